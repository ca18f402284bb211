using System.Diagnostics;
using MenuTester;

/// <summary>The tests share one collection, so the back office stand-in ends after the last of them.</summary>
[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<AppCollection>, IDisposable
{
    public void Dispose() => BackOffice.Stop();
}

/// <summary>
/// Starts the back office stand-in (stubs/backoffice) once for the test run, on 127.0.0.1:5081.
/// </summary>
static class BackOffice
{
    public const string Url = "http://127.0.0.1:5081";
    private static Process process;

    public static string Start()
    {
        if (process != null || Listening()) return Url;
        var dir = AppDriver.ExeDir;
        while (!Directory.Exists(Path.Combine(dir, "stubs", "backoffice"))) dir = Path.GetDirectoryName(dir);
        var project = Path.Combine(dir, "stubs", "backoffice");
        Run("dotnet", $"build -v q \"{project}\"").WaitForExit();
        process = Run("dotnet", $"\"{Path.Combine(project, "bin", "Debug", "net10.0", "backoffice.dll")}\" --urls {Url}");
        AppDriver.WaitFor(Listening);
        return Url;
    }

    public static void Stop()
    {
        process?.Kill();
        process = null;
    }

    private static bool Listening() => AppDriver.Listening(5081);

    private static Process Run(string file, string arguments) =>
        Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true });

    /// <summary>Opens MainForm, types the client code, user and password and presses "Autenticar".</summary>
    public static MainForm SignIn(string user, string password, bool save = false)
    {
        var form = AppDriver.Open();
        TypeCredentials(form, user, password);
        AppDriver.Get<CheckBox>(form, "cbSaveCredentials").Checked = save;
        AppDriver.Click(form, "btAuthenticate");
        AppDriver.WaitFor(() => AppDriver.Get<Button>(form, "btAuthenticate").Enabled);
        return form;
    }

    public static void TypeCredentials(MainForm form, string user, string password)
    {
        AppDriver.Get<TextBox>(form, "txtClientCode").Text = Start();
        AppDriver.Get<TextBox>(form, "txtUsername").Text = user;
        AppDriver.Get<TextBox>(form, "txtPassword").Text = password;
    }
}
