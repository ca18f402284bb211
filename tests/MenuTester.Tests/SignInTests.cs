/*
 * Signs in against the back office in BackOffice and checks what the form shows afterwards. It
 * covers the store list and how each store is displayed, the franchisee and regular menu lists,
 * the error messages for bad or failing sign-ins and menu requests, and the encrypted
 * saved-credentials file with its prefill and removal. Each test reads controls by name through
 * AppDriver. Message boxes are captured around the click that raises them.
 */
using MenuTester;

[Collection("App")]
public class SignInTests
{
    /// <summary>
    /// Reads each item through GetItemText, so assertions compare the strings the user sees rather
    /// than the item objects.
    /// </summary>
    private static List<string> Texts(ComboBox combo) => combo.Items.Cast<object>().Select(combo.GetItemText).ToList();

    [Fact]
    public void SignInListsStoresByNameAndUnpublishedFranchiseeMenus()
    {
        using var form = BackOffice.SignIn("franqueado", "franquia123");

        var stores = AppDriver.Get<ComboBox>(form, "comboStores");
        Assert.Equal(new[] { "Aeroporto", "Bairro", "Centro", "Shopping Norte" }, stores.Items.Cast<Store>().Select(s => s.Name));
        Assert.Equal("Aeroporto (LJ002)", stores.GetItemText(stores.Items[0]));
        var franchiseeMenus = AppDriver.Get<ComboBox>(form, "comboFranchiseeMenus");
        Assert.True(franchiseeMenus.Visible);
        Assert.Equal(new[] { "Cardápio Principal - Verão", "Cardápio Principal - Primavera" }, Texts(franchiseeMenus));
        Assert.True(AppDriver.Get<Button>(form, "btStart").Enabled);
    }

    /// <summary>
    /// Three failures, each with its own message: an empty user, a wrong password and a user with
    /// no access. After each one the store list must stay disabled.
    /// </summary>
    [Theory]
    [InlineData("", "x", "Campo usuário precisa ser preenchido")]
    [InlineData("gerente", "errada", "Erro de autenticação. Usuário e senha estão corretos?")]
    [InlineData("visitante", "visitante123", "O usuário informado não tem permissão de acesso")]
    public void SignInErrorsAreShown(string user, string password, string message)
    {
        using var form = AppDriver.Open();
        BackOffice.TypeCredentials(form, user, password);

        Assert.Equal(message, AppDriver.MessageBoxText(() => AppDriver.Click(form, "btAuthenticate")));
        Assert.False(AppDriver.Get<ComboBox>(form, "comboStores").Enabled);
    }

    [Fact]
    public void SigningInAgainChecksTheNewPassword()
    {
        using var form = BackOffice.SignIn("gerente", "gerente123");
        // After a successful sign-in, a changed wrong password must still be rejected when
        // authenticating again.
        AppDriver.Get<TextBox>(form, "txtPassword").Text = "errada";

        Assert.Equal("Erro de autenticação. Usuário e senha estão corretos?",
            AppDriver.MessageBoxText(() => AppDriver.Click(form, "btAuthenticate")));
    }

    [Fact]
    public void SignInWithNoStoresMenusOrFranchiseeMenusLeavesTheChoiceToStart()
    {
        // The first account has no stores, so Start must ask for a store. The second has no
        // franchisee menus, so Start must ask for a franchisee menu.
        using (var form = BackOffice.SignIn("novato", "novato123"))
        {
            Assert.Empty(AppDriver.Get<ComboBox>(form, "comboStores").Items);
            var menus = AppDriver.Get<ComboBox>(form, "cmbMenus");
            AppDriver.Click(form, "btGetMenus");
            // The menu list becomes enabled once the request ends, even when it returns nothing,
            // so this wait also works for an empty result.
            AppDriver.WaitFor(() => menus.Enabled);
            Assert.Empty(menus.Items);
            Assert.Equal("Selecione uma loja", AppDriver.MessageBoxText(() => AppDriver.Click(form, "btStart")));
        }
        using (var form = BackOffice.SignIn("franqueada", "franquia456"))
        {
            Assert.Empty(AppDriver.Get<ComboBox>(form, "comboFranchiseeMenus").Items);
            Assert.Equal("Selecione um menu de franqueado", AppDriver.MessageBoxText(() => AppDriver.Click(form, "btStart")));
        }
    }

    [Fact]
    public void SavedCredentialsAreEncryptedPrefilledAndRemoved()
    {
        var file = Path.Combine(AppDriver.MiniPosDir, ".savedCredentials");
        // The empty block signs in with saving on and disposes the form at once, so the saved file
        // must outlive the form that wrote it.
        using (BackOffice.SignIn("gerente", "gerente123", save: true)) { }

        // The plain password text must not appear anywhere in the saved file.
        Assert.DoesNotContain("gerente123", File.ReadAllText(file));
        // A new window must refill the URL, user, password and check box from the saved file.
        using var form = AppDriver.Open();
        Assert.Equal(BackOffice.Url, AppDriver.Get<TextBox>(form, "txtClientCode").Text);
        Assert.Equal("gerente", AppDriver.Get<TextBox>(form, "txtUsername").Text);
        Assert.Equal("gerente123", AppDriver.Get<TextBox>(form, "txtPassword").Text);
        Assert.True(AppDriver.Get<CheckBox>(form, "cbSaveCredentials").Checked);
        AppDriver.Click(form, "btRemoveCredentials");
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void GetMenusListsMenusThenCampaigns()
    {
        using var form = BackOffice.SignIn("gerente", "gerente123");
        var menus = AppDriver.Get<ComboBox>(form, "cmbMenus");

        AppDriver.Click(form, "btGetMenus");
        AppDriver.WaitFor(() => menus.Enabled);

        // Regular menus, prefixed "Menu - ", must come before campaigns, prefixed "Campanha - ".
        Assert.Equal(new[] { "Menu - Cardápio Principal", "Campanha - Black Friday", "Campanha - Natal" }, Texts(menus));
        Assert.True(AppDriver.Get<Button>(form, "btStart").Enabled);
    }

    [Fact]
    public void GetMenusErrorIsShownAndTheButtonsComeBack()
    {
        using var form = BackOffice.SignIn("gerente", "gerente123");
        // Overwrites the form's accessToken, so the menu request goes out with a token other than
        // the one sign-in returned.
        AppDriver.Set(form, "accessToken", "revogado");

        Assert.Equal("Erro interno solicitando menus.",
            AppDriver.MessageBoxText(() => AppDriver.Click(form, "btGetMenus")));
        // After the menu error, both buttons must be usable again.
        Assert.True(AppDriver.Get<Button>(form, "btGetMenus").Enabled);
        Assert.True(AppDriver.Get<Button>(form, "btStart").Enabled);
    }
}
