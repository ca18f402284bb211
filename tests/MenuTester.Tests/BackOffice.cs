using System.Diagnostics;
using MenuTester;
using System.Net.Sockets;

/// <summary>
/// Starts the back office stand-in (stubs/backoffice) once for the test run, on 127.0.0.1:5081,
/// and ends it when the run ends.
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
        AppDomain.CurrentDomain.ProcessExit += (s, e) => process.Kill();
        AppDriver.WaitFor(Listening);
        return Url;
    }

    private static bool Listening()
    {
        try { using (new TcpClient("127.0.0.1", 5081)) return true; }
        catch (SocketException) { return false; }
    }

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
