using System.Data.SQLite;
using System.Net.Sockets;
using System.Xml;
using MenuTester;

[Collection("App")]
public class PosTests
{
    private static readonly string ServerDir = Path.Combine(AppDriver.MiniPosDir, "data", "server");
    private static readonly string ImagesDir = Path.Combine(ServerDir, "htdocs", "sui", "images");

    /// <summary>Signs in, picks the store and the menu and presses Start; returns once it has ended.</summary>
    public static MainForm Start(string store, string menu, Action<MainForm> whileRunning = null)
    {
        var form = BackOffice.SignIn("gerente", "gerente123");
        SelectAgain(form, store, menu);
        PressStart(form, whileRunning);
        return form;
    }

    internal static void SelectAgain(MainForm form, string store, string menu)
    {
        var stores = AppDriver.Get<ComboBox>(form, "comboStores");
        stores.SelectedItem = stores.Items.Cast<Store>().Single(s => s.Name == store);
        var menus = AppDriver.Get<ComboBox>(form, "cmbMenus");
        // The menus are fetched only while the list is empty, so on a form that already has menus
        // the list is reused; the wait ends when the combo is enabled again.
        if (menus.Items.Count == 0)
        {
            AppDriver.Click(form, "btGetMenus");
            AppDriver.WaitFor(() => menus.Enabled);
        }
        // EndsWith, so an item may show more text before the menu name; exactly one item must
        // match.
        menus.SelectedItem = menus.Items.Cast<object>().Single(m => menus.GetItemText(m).EndsWith(menu));
    }

    internal static void PressStart(MainForm form, Action<MainForm> whileRunning = null)
    {
        var authenticate = AppDriver.Get<Button>(form, "btAuthenticate");
        AppDriver.Click(form, "btStart");
        // btAuthenticate turns enabled again once Start has finished; whileRunning is called on
        // each ~20 ms check, so it samples the form while work is going on.
        AppDriver.WaitFor(() => { whileRunning?.Invoke(form); return authenticate.Enabled; });
    }

    public static string StartError(string store, string menu)
    {
        using var form = BackOffice.SignIn("gerente", "gerente123");
        SelectAgain(form, store, menu);
        return AppDriver.MessageBoxText(() => AppDriver.Click(form, "btStart"));
    }

    /// <summary>
    /// Reads the first column of each row as a 64-bit integer.
    /// </summary>
    private static List<long> Column(string db, string sql)
    {
        using var connection = new SQLiteConnection($"Data Source={Path.Combine(ServerDir, "databases", db)}");
        connection.Open();
        using var command = new SQLiteCommand(sql, connection);
        using var reader = command.ExecuteReader();
        var values = new List<long>();
        while (reader.Read()) values.Add(reader.GetInt64(0));
        return values;
    }

    private static string Bundle(string path) => File.ReadAllText(Path.Combine(ServerDir, "bundles", path));

    private static string Loader(string path, string xpath)
    {
        var xml = new XmlDocument();
        xml.LoadXml(Bundle(path));
        // Null when the path matches nothing, which the Assert.Null checks rely on.
        return xml.SelectSingleNode(xpath)?.InnerText;
    }

    /// <summary>
    /// The test POS started by the program listens on 8080.
    /// </summary>
    public static bool PortInUse() => AppDriver.Listening(8080);

    [Fact]
    public void StartPreparesAndRunsTheTestPos()
    {
        var polled = new List<int>();
        var form = Start("Shopping Norte", "Cardápio Principal", f =>
        {
            if (AppDriver.Get<Label>(f, "lbStatus").Text == "Aguardando geração do cardápio")
                polled.Add(AppDriver.Get<ProgressBar>(f, "progressBar").Value);
        });
        try
        {
            Assert.True(AppDriver.Get<Button>(form, "btStop").Enabled, AppDriver.Get<Label>(form, "lbStatus").Text);
            // The job's 0.5 is expected to appear as 45 on the bar, and no sample may leave the
            // 40–50 band.
            Assert.Contains(45, polled);
            Assert.All(polled, p => Assert.InRange(p, 40, 50));

            Assert.Equal(new long[] { 1, 1, 2, 2, 9 }, Column("product.db", "SELECT POSId FROM PosSaleTypeNavigation ORDER BY POSId"));
            foreach (var table in new[] { "PosState", "UserCount", "CustomModel", "PosHistory" })
                Assert.Equal(new long[] { 1, 2, 9 }, Column("posctrl.db", $"SELECT DISTINCT PosId FROM {table} ORDER BY PosId"));
            Assert.Equal(new long[] { 1, 2, 9 }, Column("users.db", "SELECT UserId FROM Users ORDER BY UserId"));
            // Till 9 has pod TT, the totem.
            Assert.Equal(new long[] { 9 }, Column("posctrl.db", "SELECT PosId FROM PosState WHERE PodType = 'TT'"));

            Assert.Equal("printer", Loader("posctrl/posctrl_POS1.cfg", "//group[@name='UsedServices']/key[@name='printer']/string"));
            Assert.Equal("printer", Loader("device-manager/device-manager.cfg", "//group[@name='printer']/key[@name='port']/string"));
            Assert.Equal("2", Loader("electronic-payment/electronic-payment_POS2.cfg", "//group[@name='PaymentTypes']/group[@name='Fake']/key[@name='PosId']/string"));
            Assert.Null(Loader("electronic-payment/electronic-payment_POS2.cfg", "//group[@name='Sitef']"));
            Assert.Equal("Fake", Loader("electronic-payment/electronic-payment_POS2.cfg", "//key[@name='AskDocumentProcessor']/string"));
            Assert.Equal("True", Loader("sat/sat.cfg", "//key[@name='IsFake']/string"));
            Assert.Equal("127.0.0.1", Loader("internalorder/internalorder.cfg", "//key[@name='Host']/string"));
            // The store.cfg bundle from the archive is not installed.
            Assert.False(Directory.Exists(Path.Combine(ServerDir, "bundles", "storecfg")));
            Assert.Equal("LJ001", Bundle("store.txt"));

            foreach (var image in new[] { "PRT00001001.png", "PRT00001003.png", "NAV00000002.png", "totem_welcome.png", "totem_banner1.png", "totem_credit.png" })
                Assert.True(File.Exists(Path.Combine(ImagesDir, image)), image);
            Assert.Contains("\"changeTime\":5", Bundle("internalorder/totemConfig.json"));
            Assert.True(File.Exists(Path.Combine(ServerDir, "htdocs", "pos", "ScreenLayout.xml")));

            AppDriver.WaitFor(PortInUse, 10000);
            var tills = AppDriver.Get<ComboBox>(form, "cmbPos");
            // The totem till 9 is not among the tills offered in cmbPos.
            Assert.Equal(new[] { 1, 2 }, tills.Items.Cast<KeyValuePair<int, List<string>>>().Select(t => t.Key));
        }
        finally
        {
            form.Close();
        }
    }

    [Fact]
    public void RestartKeepsTheSameCatalogDeletesOldTotemImagesAndClearsAnotherCatalog()
    {
        var form = Start("Shopping Norte", "Cardápio Principal");
        try
        {
            var fries = Path.Combine(ImagesDir, "PRT00001002.png");
            // Its write time shows below whether a restart with the same menu downloads the image
            // again.
            var written = File.GetLastWriteTimeUtc(fries);
            var oldTotemImage = Path.Combine(ImagesDir, "totem_old.png");
            File.WriteAllText(oldTotemImage, "old");
            // A totemConfig.json that names an older totem image, which the restart is expected to
            // delete.
            File.WriteAllText(Path.Combine(ServerDir, "bundles", "internalorder", "totemConfig.json"),
                "{\"images\": {\"old\": \"/sui/images/totem_old.png\"}}");
            var tills = AppDriver.Get<ComboBox>(form, "cmbPos");
            tills.SelectedIndex = 1;
            AppDriver.Click(form, "btStop");
            PressStart(form);
            // Same catalog: the image is kept rather than fetched again.
            Assert.Equal(written, File.GetLastWriteTimeUtc(fries));
            Assert.False(File.Exists(oldTotemImage));
            // The selected till survives the restart.
            Assert.Equal(2, ((KeyValuePair<int, List<string>>)tills.SelectedItem).Key);

            AppDriver.Click(form, "btStop");
            SelectAgain(form, "Shopping Norte", "Black Friday");
            var warning = AppDriver.MessageBoxText(() => PressStart(form));

            Assert.Equal("1 imagem(ns) não puderam ser baixadas após 5 tentativas. O POS será iniciado sem elas.", warning);
            // Another catalog: images of the old one are cleared.
            Assert.False(File.Exists(fries));
            Assert.True(File.Exists(Path.Combine(ImagesDir, "PRT00001001.png")));
            Assert.True(AppDriver.Get<Button>(form, "btStop").Enabled);

            AppDriver.Click(form, "btStop");
            SelectAgain(form, "Aeroporto", "Cardápio Principal");
            PressStart(form);
            // Aeroporto has only till 1.
            Assert.Equal(new[] { 1 }, tills.Items.Cast<KeyValuePair<int, List<string>>>().Select(t => t.Key));
        }
        finally
        {
            form.Close();
        }
    }

    [Fact]
    public void OlderServerFallsBackToSyncGeneration()
    {
        var form = Start("Aeroporto", "Cardápio Principal");
        try
        {
            Assert.True(AppDriver.Get<Button>(form, "btStop").Enabled);
            Assert.Equal(new long[] { 1 }, Column("product.db", "SELECT POSId FROM PosSaleTypeNavigation"));
        }
        finally
        {
            form.Close();
        }
    }

    [Theory]
    [InlineData("Centro", "Cardápio Principal", "As seguintes lojas estão sem navegação:\nCentro")]
    [InlineData("Bairro", "Cardápio Principal", "Os seguintos produtos possuem part codes inválidos:\nSuco Natural\nCombo Kids")]
    [InlineData("Shopping Norte", "Natal", "Erro na geração do cardápio.")]
    public void GenerationRefusalsAreShown(string store, string menu, string message)
    {
        Assert.Equal(message, StartError(store, menu));
        Assert.False(PortInUse());
    }

    [Fact]
    public void BrokenStoreConfigKeepsTheTotemConfig()
    {
        var totemConfig = Path.Combine(ServerDir, "bundles", "internalorder", "totemConfig.json");
        Directory.CreateDirectory(Path.GetDirectoryName(totemConfig));
        File.WriteAllText(totemConfig, "{\"languages\": [\"pt-BR\"]}");

        Assert.NotEmpty(StartError("Rodoviária", "Cardápio Principal"));
        Assert.Equal("{\"languages\": [\"pt-BR\"]}", File.ReadAllText(totemConfig));
        Assert.False(PortInUse());
    }

    [Fact]
    public void BusyPort8080IsReported()
    {
        // Holding 8080 here makes the program find the port taken before it starts the POS.
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 8080);
        listener.Start();
        try
        {
            Assert.Equal("A porta 8080 está sendo ocupada por outro programa. O POS de testes precisa da porta 8080 livre.",
                StartError("Shopping Norte", "Cardápio Principal"));
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void LoaderXmlGivesTillPodAndSaleTypesAndSeedsEachTillOnce()
    {
        // Only private helpers are called, so nothing is signed in.
        using var form = AppDriver.Open();
        var xml = new XmlDocument();
        xml.LoadXml("<config><group name=\"POS\"><group name=\"POS12\"><key name=\"pod\"><string>TT</string></key>"
            + "<key name=\"saleTypeQuick\"><array><string>EI</string><string>TO</string><string>EI</string></array></key>"
            + "<key name=\"saleTypeTable\"><array><string>TO</string><string>DL</string></array></key></group></group></config>");

        Assert.Equal(12, AppDriver.Call(form, "GetPosIdFromLoaderXml", xml));
        Assert.Equal("TT", AppDriver.Call(form, "GetPodTypeFromLoaderXml", xml));
        // Quick sale types keep their repeats, and table sale types already listed (TO) are
        // skipped.
        Assert.Equal(new[] { "EI", "TO", "EI", "DL" }, (List<string>)AppDriver.Call(form, "GetSaleTypesFromLoaderXml", xml));
        // With no userControlType key the default is QSR.
        Assert.Equal("QSR", AppDriver.Call(form, "GetUserControlTypeFromLoaderXml", xml));

        using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml.OuterXml)))
            AppDriver.Call(form, "FillSaleTypesFromLoaderFile", stream, "posctrl_POS12.cfg");
        // Pod TT puts till 12 among the totems and not among the regular tills.
        Assert.True(AppDriver.Get<SortedDictionary<int, List<string>>>(form, "totemPosSaleTypes").ContainsKey(12));
        Assert.Empty(AppDriver.Get<SortedDictionary<int, List<string>>>(form, "allPosSaleTypes"));

        // A till that one loader names as a totem and another as a regular POS is seeded once.
        using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml.OuterXml.Replace("TT", "FL"))))
            AppDriver.Call(form, "FillSaleTypesFromLoaderFile", stream, "posctrl_POS12.cfg");
        AppDriver.Call(form, "AddDatabaseUsers");
        Assert.Equal(new long[] { 12 }, Column("users.db", "SELECT UserId FROM Users"));

        var noPos = new XmlDocument();
        noPos.LoadXml("<config><group name=\"Other\"/></config>");
        // Without a POS group the id is -1 and the pod an empty string.
        Assert.Equal(-1, AppDriver.Call(form, "GetPosIdFromLoaderXml", noPos));
        Assert.Equal("", AppDriver.Call(form, "GetPodTypeFromLoaderXml", noPos));
    }
}
