/*
 * Test helpers that run MenuTester inside the test process and reach into its forms by reflection.
 * RunProgram must come first, and Open runs it on its first call. Tests then open forms, read or
 * set their fields, call private methods and click buttons. Because everything runs on the test
 * thread, WaitFor and MessageBoxText pump the WinForms messages so the form's handlers get to run.
 */
using System.Reflection;
using MenuTester;

/// <summary>
/// Drives the real program from the tests: Program.Main runs once so the launcher's own entry
/// assembly is set, then each test opens MainForm, clicks its buttons and pumps its messages.
/// </summary>
static class AppDriver
{
    public static readonly string ExeDir = AppDomain.CurrentDomain.BaseDirectory;
    public static readonly string MiniPosDir = Path.Combine(ExeDir, "minipos");
    private static bool programRan;

    /// <summary>Runs Program.Main, as the program starts, and closes its window once shown.</summary>
    public static MainForm RunProgram()
    {
        MainForm shown = null;
        // The WinForms timer ticks inside the message loop that Program.Main runs, so it is what
        // finds and closes the window and lets ExecuteAssembly return.
        var timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += (s, e) =>
        {
            shown = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
            if (shown == null) return;
            timer.Stop();
            shown.Close();
        };
        timer.Start();
        // Runs the program's Main in this AppDomain and returns only when Main does.
        AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(ExeDir, "MenuTester.exe"));
        programRan = true;
        return shown;
    }

    public static MainForm Open(string config = "{\"Internal\": false}")
    {
        if (!programRan) RunProgram();
        // Written before the form is built, so the form sees this config; passing null deletes the
        // file and leaves the defaults.
        WriteConfig(config);
        var form = new MainForm();
        form.Show();
        Application.DoEvents();
        return form;
    }

    public static void WriteConfig(string json)
    {
        var path = Path.Combine(ExeDir, "config.json");
        if (json == null) File.Delete(path); else File.WriteAllText(path, json);
    }

    public static T Get<T>(object form, string name) =>
        (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(form);

    /// <summary>
    /// Unlike Get, only non-public fields are found here.
    /// </summary>
    public static void Set(object form, string name, object value) =>
        form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, value);

    public static object Call(object form, string name, params object[] args)
    {
        try
        {
            return form.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).Invoke(form, args);
        }
        catch (TargetInvocationException e)
        {
            // Rethrows the method's own exception, so tests can assert on it instead of on the
            // reflection wrapper.
            throw e.InnerException;
        }
    }

    public static void Click(object form, string button) => Get<Button>(form, button).PerformClick();

    public static bool Listening(int port)
    {
        // A successful connection means something listens on the port; a refused one gives
        // SocketException and false.
        try { using (new System.Net.Sockets.TcpClient("127.0.0.1", port)) return true; }
        catch (System.Net.Sockets.SocketException) { return false; }
    }

    /// <summary>Pumps the form's messages until the condition holds.</summary>
    public static void WaitFor(Func<bool> condition, int timeoutMs = 60000)
    {
        // The condition is checked before every pump, so one that already holds returns at once
        // without pumping.
        var deadline = DateTime.Now.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            if (DateTime.Now > deadline) throw new TimeoutException("Condition not met in time");
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    /// <summary>
    /// Runs the action and pumps until a message box opens; returns its text and closes it.
    /// </summary>
    public static string MessageBoxText(Action action, int timeoutMs = 60000)
    {
        string text = null;
        // Started before the action, because a modal box blocks the action until it closes; the
        // timer still ticks inside the box's own loop and closes it from there.
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            // Any open form other than MainForm is taken to be the box.
            var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is MainForm));
            if (box == null) return;
            timer.Stop();
            text = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
            box.Close();
        };
        timer.Start();
        try
        {
            action();
            WaitFor(() => text != null, timeoutMs);
        }
        finally
        {
            timer.Stop();
        }
        return text;
    }
}
