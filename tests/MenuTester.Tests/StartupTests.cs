/*
 * Checks startup through the real entry point, including the version suffix in the title and the
 * session log. It also checks that config.json alone decides between internal and customer sign-in
 * controls.
 */
using MenuTester;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

[Collection("App")]
public class StartupTests
{
    [Fact]
    public void ProgramOpensWindowInCustomerModeAndLogsSession()
    {
        AppDriver.WriteConfig("{\"Internal\": false}");
        var form = AppDriver.RunProgram();

        Assert.NotNull(form);
        Assert.Matches(@"\(v\d+\.\d+\.\d+\)$", form.Text);
        // Single requires exactly one log file after this startup.
        var log = File.ReadAllText(Directory.GetFiles(Path.Combine(AppDriver.MiniPosDir, "logs")).Single());
        Assert.Contains("=== Session started ===", log);
    }

    [Theory]
    [InlineData("{\"Internal\": true}", true)]
    [InlineData("{\"Internal\": false}", false)]
    [InlineData("{ not json", false)]
    [InlineData(null, false)]
    public void ConfigJsonPicksAuthMode(string config, bool internalMode)
    {
        using var form = AppDriver.Open(config);

        Assert.Equal(internalMode, AppDriver.Get<ComboBox>(form, "cmbEnvironment").Visible);
        Assert.Equal(!internalMode, AppDriver.Get<TextBox>(form, "txtUsername").Visible);
        Assert.Equal(!internalMode, AppDriver.Get<TextBox>(form, "txtPassword").Visible);
        form.Close();
    }
}
