/*
 * Drives the tester window to open till screens, stop the POS and close the window, and checks the
 * signs these leave behind: the hv.log request line, the browser process, the port and the session
 * log. OpenScreen is the shared path into a screen: pick a screen type, pick a till, click open,
 * then wait for the server log to show the matching GET. The last two tests cover OIDC sign-in
 * through the browser and its timeout.
 */
using System.Diagnostics;
using MenuTester;

[Collection("App")]
public class ScreenTests
{
    private static readonly string HvLog = Path.Combine(AppDriver.MiniPosDir, "data", "server", "logs", "hv.log");

    private static void OpenScreen(MainForm form, string radio, int till, string request)
    {
        AppDriver.Get<RadioButton>(form, radio).Checked = true;
        var tills = AppDriver.Get<ComboBox>(form, "cmbPos");
        // Single fails the test if no till, or more than one, has the requested key, instead of
        // quietly leaving the previous selection; till 2 picks the entry whose Key is 2.
        tills.SelectedItem = tills.Items.Cast<KeyValuePair<int, List<string>>>().Single(t => t.Key == till);
        AppDriver.Click(form, "btOpenUi");
        // The trailing space in the pattern keeps "/sui/?posid=1" from matching a logged
        // "/sui/?posid=10". Checking File.Exists first avoids reading hv.log before the server has
        // created it.
        AppDriver.WaitFor(() => File.Exists(HvLog) && File.ReadAllText(HvLog).Contains($"GET {request} "));
    }

    [Fact]
    public void OpenUiShowsTheChosenTillsScreenInAFreshBrowser()
    {
        var form = PosTests.Start("Shopping Norte", "Cardápio Principal");
        try
        {
            OpenScreen(form, "rbPos", 1, "/sui/?posid=1");
            // The first browser is captured before the second open so the test can then check that
            // opening another screen ended it.
            var firstBrowser = AppDriver.Get<Process>(form, "chromeProcess");
            OpenScreen(form, "rbMobilePos", 2, "/sui/?posid=2&mobile=true");
            Assert.True(firstBrowser.HasExited);

            OpenScreen(form, "rbTotem", 9, "/nti/?totemid=9");
            var tills = AppDriver.Get<ComboBox>(form, "cmbPos");
            // After opening the totem screen for till 9, the till list must hold exactly one
            // entry, key 9.
            Assert.Equal(new[] { 9 }, tills.Items.Cast<KeyValuePair<int, List<string>>>().Select(t => t.Key));
        }
        finally
        {
            // Closing in finally keeps a failed assertion from leaving the window open for the
            // next test in the collection.
            form.Close();
        }
    }

    [Fact]
    public void StopEndsThePosAndTheBrowser()
    {
        using var form = PosTests.Start("Shopping Norte", "Cardápio Principal");
        OpenScreen(form, "rbPos", 1, "/sui/?posid=1");
        var browser = AppDriver.Get<Process>(form, "chromeProcess");

        AppDriver.Click(form, "btStop");

        Assert.False(PosTests.PortInUse());
        Assert.True(browser.HasExited);
        Assert.True(AppDriver.Get<Button>(form, "btStart").Enabled);
        Assert.False(AppDriver.Get<Button>(form, "btOpenUi").Enabled);
        // A second stop on an already stopped POS must not throw.
        AppDriver.Click(form, "btStop");
    }

    [Fact]
    public void ClosingTheWindowEndsThePosAndClosesTheLog()
    {
        var form = PosTests.Start("Aeroporto", "Cardápio Principal");

        form.Close();

        Assert.False(PosTests.PortInUse());
        // Takes the log file that sorts last by name; TrimEnd below lets a trailing newline pass
        // the EndsWith check.
        var log = Directory.GetFiles(Path.Combine(AppDriver.MiniPosDir, "logs")).OrderBy(f => f).Last();
        Assert.EndsWith("=== Session closed ===", File.ReadAllText(log).TrimEnd());
    }

    [Fact]
    public void InternalModeSignsInThroughOidcInTheBrowser()
    {
        using var form = AppDriver.Open("{\"Internal\": true}");
        AppDriver.Get<TextBox>(form, "txtClientCode").Text = BackOffice.Start();

        AppDriver.Click(form, "btAuthenticate");
        // The button being enabled again is the sign that the browser sign-in has finished.
        AppDriver.WaitFor(() => AppDriver.Get<Button>(form, "btAuthenticate").Enabled);

        Assert.Equal(5, AppDriver.Get<ComboBox>(form, "comboStores").Items.Count);
        Assert.True(AppDriver.Get<Button>(form, "btGetMenus").Visible);
    }

    [Fact]
    public void OidcSignInTimesOutWhenTheBrowserNeverAnswers()
    {
        // /bin/true exits without opening any page, so the sign-in never gets an answer and
        // Authenticate must throw the timeout message.
        var authenticator = new OidcAuthenticator("/bin/true", BackOffice.Start(), 2000);

        var error = Assert.Throws<Exception>(() => authenticator.Authenticate());
        Assert.Equal("Tempo limite atingido aguardando a autenticação no navegador.", error.Message);
    }
}
