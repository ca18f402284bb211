/*
 * Runs a desktop launcher that signs in to a backoffice, lets the user pick a store and menu, then
 * prepares local data and starts a test POS on port 8080. The constructor resolves every working
 * folder under a "minipos" directory beside the entry assembly, loads config.json to choose
 * internal (OIDC) or customer (username/password) mode, and restores encrypted saved credentials.
 * Authenticate and Start each run a fresh BackgroundWorker: the first logs in and loads stores and
 * menus, the second fills the per-run dictionaries, prepares databases and images, and launches
 * the POS. The selections captured by Start are kept in fields for the worker steps to read. Stop
 * and form closing kill both child processes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using MenuTester.models;
using MenuTester.models.response;
using Newtonsoft.Json;

namespace MenuTester
{
    public partial class MainForm : Form
    {
        // key:saleType, value: Dictionary: key:posId, value: navsId
        private Dictionary<string, Dictionary<int, int>> navsIdBySaleTypeAndPosId = [];
        // key: posId, value: Dictionary: key: LOADER_<TIPOVENDA>, value: nav.id
        private Dictionary<int, Dictionary<string, int>> navsIdByPosId = [];
        // key: posId, value: salesType
        private SortedDictionary<int, List<string>> allPosSaleTypes = [];
        /// <summary>
        /// Filled during a start run, like the maps below, and cleared at the start of the next
        /// one; after a successful start the totem option is enabled only when this map has
        /// entries.
        /// </summary>
        private SortedDictionary<int, List<string>> totemPosSaleTypes = [];
        private Dictionary<int, string> posUserControlTypes = [];
        private Dictionary<int, string> posFunctions = [];
        private int posId = 1;

        /// <summary>
        /// Key for the saved-credentials file; if it changes, older files fail to decrypt, and the
        /// constructor then deletes them.
        /// </summary>
        private const string CryptoKey = "REPLACE_WITH_CRYPTO_KEY";
        /// <summary>
        /// Both processes are killed with their whole process trees by StopProcesses, on Stop and
        /// when the form closes.
        /// </summary>
        private Process hvProcess;
        private Process chromeProcess;
        private readonly string baseDir;
        private readonly string databasesDir;
        private readonly string posUiDir;
        private readonly string htdocsDir;
        private readonly string imagesDir;
        private readonly string staticDir;
        private readonly string bundlesDir;
        private readonly Color defaultLabelColor;

        private string accessToken;
        private LoginAccess loginAccess;
        private PosConfig posConfig;
        /// <summary>
        /// Only the OIDC path sets this, to 90% of the token lifetime; EnsureAuthenticated rejects
        /// the token from this moment on.
        /// </summary>
        private DateTime validThrough;
        private int selectedStoreId;
        private int? selectedFranchiseeMenu;
        /// <summary>
        /// Comes from the franchisee menu's MenuId when the login has a hierarchy, otherwise from
        /// the id of the item picked in cmbMenus.
        /// </summary>
        private int? selectedMenu;
        private string selectedStoreCode;

        /// <summary>
        /// Also used as the default HTTP connection limit, so the number of parallel downloads is
        /// not held back by the per-host connection cap.
        /// </summary>
        private const int MaxConcurrentImageDownloads = 20;
        private const int MaxImageDownloadAttempts = 5;
        private const int ImageRequestTimeoutMs = 30000;
        /// <summary>
        /// 180000 ms is 3 minutes; the warning after start divides by 60000 to show that figure.
        /// </summary>
        private const int ImageDownloadOverallTimeoutMs = 180000;
        /// <summary>
        /// This count and the timeout flag are read when the start worker completes and are reset
        /// there after any warning is shown.
        /// </summary>
        private int failedImageDownloadCount;
        private bool imageDownloadTimedOut;
        private int totalImagesToDownload;
        private readonly object imageDownloadLock = new object();
        private const string SuiImagesPrefix = "/sui/images/";
        private RadioButton rbPosDelivery;

        /// <summary>
        /// Set-up order matters: the logger needs baseDir, and ConfigureAuthMode and the credential
        /// restore need posConfig, so posConfig is loaded before either.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            // ToString(3) shows only major.minor.build of the assembly version.
            Text = $@"3S-Checkout MiniPOS Launcher (v{Assembly.GetExecutingAssembly().GetName().Version.ToString(3)})";
            baseDir = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), @"minipos");
            AppLogger.Initialize(baseDir);
            posConfig = LoadPosConfig();
            // Index 0 selects the production backoffice host in GetBaseUrl; only index 1, in
            // internal mode, selects staging.
            cmbEnvironment.SelectedIndex = 0;
            ConfigureAuthMode();
            ServicePointManager.DefaultConnectionLimit = MaxConcurrentImageDownloads;
            databasesDir = Path.Combine(baseDir, "data", "server", "databases");
            posUiDir = Path.Combine(baseDir, "data", "server", "htdocs", "pos");
            htdocsDir = Path.Combine(baseDir, "data", "server", "htdocs");
            imagesDir = Path.Combine(baseDir, "data", "server", "htdocs", "sui", "images");
            staticDir = Path.Combine(baseDir, "data", "server", "htdocs", "sui", "static");
            bundlesDir = Path.Combine(baseDir, "data", "server", "bundles");

            if (!Directory.Exists(imagesDir))
            {
                Directory.CreateDirectory(imagesDir);
            }

            if (!Directory.Exists(staticDir))
            {
                Directory.CreateDirectory(staticDir);
            }

            // Kept so the status label can go back to its designer colour after an error has
            // turned it red.
            defaultLabelColor = lbStatus.ForeColor;
            // Saved credentials are only restored in customer mode, since internal mode has no
            // username or password fields.
            if (!IsInternal() && File.Exists(GetSavedCredentialsFileName()))
            {
                try
                {
                    // The file holds UTF-8 cipher text that decrypts with CryptoKey to JSON of the
                    // Credentials model.
                    var bytes = File.ReadAllBytes(GetSavedCredentialsFileName());
                    var o = new UTF8Encoding();
                    var cryptText = o.GetString(bytes);
                    var json = StringCipher.Decrypt(cryptText, CryptoKey);
                    var credentials = JsonConvert.DeserializeObject<Credentials>(json);
                    txtClientCode.Text = credentials.ClientCode;
                    txtUsername.Text = credentials.Username;
                    txtPassword.Text = credentials.Password;
                    cbSaveCredentials.Checked = true;
                    btGetMenus.Enabled = true;
                }
                catch (Exception ex)
                {
                    // Any failure here (unreadable file, wrong key, bad JSON) removes the file so
                    // the next launch does not fail the same way; a failed delete is ignored.
                    AppLogger.Error("Failed to read saved credentials - removing the file", ex);
                    try
                    {
                        File.Delete(GetSavedCredentialsFileName());
                    }
                    catch (Exception)
                    {
                        // Ignore
                    }
                }
            }
        }

        /// <summary>
        /// A missing or invalid config.json gives an empty PosConfig, which IsInternal treats as
        /// customer mode.
        /// </summary>
        private PosConfig LoadPosConfig()
        {
            try
            {
                var configFile = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "config.json");
                return JsonConvert.DeserializeObject<PosConfig>(File.ReadAllText(configFile));
            }
            catch (Exception ex)
            {
                AppLogger.Error("Failed to read config.json - defaulting to customer (non-internal) mode", ex);
                return new PosConfig();
            }
        }

        /// <summary>
        /// The property pattern is false for a null config, which JSON content of just null would
        /// produce.
        /// </summary>
        private bool IsInternal() => posConfig is { Internal: true };

        private void ConfigureAuthMode()
        {
            var internalMode = IsInternal();
            lbEnvironment.Visible = internalMode;
            cmbEnvironment.Visible = internalMode;
            lbUsername.Visible = !internalMode;
            txtUsername.Visible = !internalMode;
            lbPassword.Visible = !internalMode;
            txtPassword.Visible = !internalMode;
            cbSaveCredentials.Visible = !internalMode;
            btRemoveCredentials.Visible = !internalMode;
            // The button moves because the hidden username and password rows leave a different
            // layout in each mode.
            btAuthenticate.Location = internalMode ? new Point(429, 68) : new Point(501, 122);
        }

        private void btAuthenticate_Click(object sender, EventArgs e)
        {
            if (!ValidateParameters())
            {
                return;
            }

            progressBar.Value = 0;
            progressBar.Style = ProgressBarStyle.Marquee;
            btAuthenticate.Enabled = false;
            btStop.Enabled = false;
            btStart.Enabled = false;
            lbStatus.ForeColor = defaultLabelColor;
            lbStatus.Text = "";
            // A new login is posted even while the previous token is still valid, since the client
            // code, user or password may have changed.
            accessToken = null;
            comboStores.Items.Clear();
            comboStores.SelectedItem = null;
            comboStores.Enabled = false;
            comboFranchiseeMenus.Items.Clear();
            comboFranchiseeMenus.SelectedItem = null;
            comboFranchiseeMenus.Enabled = false;
            comboFranchiseeMenus.Visible = false;
            cmbMenus.Visible = false;
            cmbMenus.Items.Clear();
            cmbMenus.SelectedItem = null;
            btGetMenus.Visible = false;

            // Any exception thrown in DoWork reaches the completed handler as e.Error, where it is
            // logged and shown; the UI is only re-enabled there.
            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += AuthenticateBackgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += AuthenticateBackgroundWorker_RunWorkerCompleted;
            backgroundWorker.RunWorkerAsync();
        }

        private void btStart_Click(object sender, EventArgs e)
        {
            if (!ValidateParameters())
            {
                return;
            }
            if (comboStores.SelectedItem == null)
            {
                MessageBox.Show(@"Selecione uma loja", @"ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Which menu control is shown depends on the login: franchisee menus when there is a
            // HierarchyId, otherwise the menu list loaded with btGetMenus.
            if (comboFranchiseeMenus.Visible && comboFranchiseeMenus.SelectedItem == null)
            {
                MessageBox.Show(@"Selecione um menu de franqueado", @"ERRO", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }
            if (cmbMenus.Visible && cmbMenus.SelectedItem == null)
            {
                MessageBox.Show(@"Selecione um menu ou uma campanha para testar", @"ERRO", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            progressBar.Value = 0;
            btStop.Enabled = false;
            btStart.Enabled = false;
            btAuthenticate.Enabled = false;

            selectedStoreId = ((Store)comboStores.SelectedItem).Id;
            selectedStoreCode = ((Store)comboStores.SelectedItem).Code;
            // HierarchyId decides the source of the menu ids, so it has to match the control that
            // was checked above.
            if (loginAccess.HierarchyId != null)
            {
                selectedFranchiseeMenu = ((FranchiseeMenu)comboFranchiseeMenus.SelectedItem).Id;
                selectedMenu = ((FranchiseeMenu)comboFranchiseeMenus.SelectedItem).MenuId;
            }
            else
            {
                selectedFranchiseeMenu = null;
                // Items in cmbMenus are read dynamically, so an item without an id member fails
                // here at run time.
                selectedMenu = ((dynamic)cmbMenus.SelectedItem).id;
            }
            comboStores.Enabled = false;
            comboFranchiseeMenus.Enabled = false;
            cmbMenus.Enabled = false;
            btGetMenus.Enabled = false;
            lbStatus.ForeColor = defaultLabelColor;

            rbPos.Enabled = false;
            rbMobilePos.Enabled = false;
            rbTotem.Enabled = false;
            btOpenUi.Enabled = false;
            cmbPos.Enabled = false;
            // Progress reporting must be switched on, or ReportProgress in the worker throws.
            var backgroundWorker = new BackgroundWorker()
            {
                WorkerReportsProgress = true
            };
            backgroundWorker.DoWork += StartPosBackgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += StartPosBackgroundWorker_RunWorkerCompleted;
            backgroundWorker.ProgressChanged += StartPosBackgroundWorker_ProgressChanged;
            backgroundWorker.RunWorkerAsync();
        }

        private void btStop_Click(object sender, EventArgs e)
        {
            StopProcesses();
            btStop.Enabled = false;
            btStart.Enabled = true;
            rbPos.Enabled = false;
            rbTotem.Enabled = false;
            rbMobilePos.Enabled = false;
            btOpenUi.Enabled = false;
            pbPosStopped.Visible = true;
            pbPosStarted.Visible = false;
            // Only the control for the current login mode is re-enabled, so the user can pick
            // another menu and start again.
            if (loginAccess.HierarchyId != null)
            {
                comboFranchiseeMenus.Enabled = true;
            }
            else
            {
                cmbMenus.Enabled = true;
                btGetMenus.Enabled = true;
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            StopProcesses();
            AppLogger.Close();
        }

        /// <summary>
        /// Login has to finish first, because GetLoginAccess runs after it and relies on the
        /// session it sets up.
        /// </summary>
        private void AuthenticateBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (IsInternal())
            {
                AuthenticateWithOidc();
            }
            else
            {
                PerformLogin();
            }
            loginAccess = GetLoginAccess();
            // Stores are sorted by Name with string.CompareTo, which is culture-aware, before the
            // combo shows them.
            loginAccess.Stores.Sort(delegate(Store store1, Store store2) { return store1.Name.CompareTo(store2.Name); });
            e.Result = loginAccess;
        }

        private void AuthenticateBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBar.Value = 0;
            progressBar.Style = ProgressBarStyle.Blocks;
            btAuthenticate.Enabled = true;
            // The click disabled Stop; a POS that is still running can be stopped again.
            btStop.Enabled = pbPosStarted.Visible;
            lbStatus.ForeColor = defaultLabelColor;
            lbStatus.Text = "";
            if (e.Error != null)
            {
                AppLogger.Error("Authentication failed", e.Error);
                MessageBox.Show(e.Error.Message, @"ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            AppLogger.Info("Authentication completed successfully");
            var result = e.Result as LoginAccess;
            comboStores.Items.Clear();
            comboStores.Items.AddRange(result.Stores.ToArray());
            // With no stores nothing is selected, and Start asks for a store.
            comboStores.SelectedIndex = result.Stores.Count > 0 ? 0 : -1;
            comboStores.Enabled = true;

            comboFranchiseeMenus.Items.Clear();
            // With a hierarchy, Start is enabled straight away; without one, the user must first
            // load menus with btGetMenus.
            if (result.HierarchyId != null)
            {
                comboFranchiseeMenus.Items.AddRange(result.FranchiseeMenus.ToArray());
                comboFranchiseeMenus.SelectedIndex = result.FranchiseeMenus.Count > 0 ? 0 : -1;
                comboFranchiseeMenus.Enabled = true;
                comboFranchiseeMenus.Visible = true;
                btStart.Enabled = true;
            }
            else
            {
                comboFranchiseeMenus.Visible = false;

                cmbMenus.Items.Clear();
                cmbMenus.Text = "";
                cmbMenus.Enabled = false;
                cmbMenus.Visible = true;

                btGetMenus.Visible = true;
                btGetMenus.Enabled = true;
            }
        }

        private void StartPosBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Clearing these maps keeps a restart, possibly for another store, from mixing in
            // entries from the previous run.
            navsIdBySaleTypeAndPosId.Clear();
            navsIdByPosId.Clear();
            allPosSaleTypes.Clear();
            totemPosSaleTypes.Clear();
            posUserControlTypes.Clear();
            posFunctions.Clear();
            // A successful connect means something already listens on 8080; a refused connect
            // throws, is ignored, and leaves the port marked free.
            using (var tcpListener = new TcpClient())
            {
                bool portInUse = false;
                try
                {
                    tcpListener.Connect("127.0.0.1", 8080);
                    portInUse = true;
                }
                catch (Exception)
                {
                    // Ignore
                }

                if (portInUse)
                {
                    throw new Exception("A porta 8080 está sendo ocupada por outro programa. O POS de testes precisa da porta 8080 livre.");
                }
            }
            // The steps run in this fixed order, and the ones given the worker can report their
            // own progress; this method reports only 90 and 95.
            DeleteOldDatabases();
            DownloadProductDatabase(worker);
            DownloadProductAndCategoryImages(worker);
            DownloadStoreLoaders(worker);
            SetDefaultDatabasesValues(worker);
            worker.ReportProgress(90, "Atualizando banco local");
            CleanDatabases();
            AddDatabaseUsers();
            worker.ReportProgress(95, "Executando POS");

            // The POS is started last, only after every earlier step has returned without
            // throwing.
            StartHv();
        }

        /// <summary>
        /// Runs on the UI thread; UserState always carries the status text passed to
        /// ReportProgress.
        /// </summary>
        private void StartPosBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
            lbStatus.Text = (string)e.UserState;
        }

        private void StartPosBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBar.Value = 100;
            comboStores.Enabled = true;
            comboFranchiseeMenus.Enabled = true;
            btAuthenticate.Enabled = true;
            if (e.Error != null)
            {
                AppLogger.Error("Failed to start POS", e.Error);
                MessageBox.Show(e.Error.Message, @"ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Line breaks are replaced so a multi-line error message stays on the single
                // status line.
                lbStatus.Text = e.Error.Message.Replace('\n', ' ');
                lbStatus.ForeColor = Color.Red;
                btStop.Enabled = false;
                btStart.Enabled = true;
                pbPosStopped.Visible = true;
                pbPosStarted.Visible = false;
                rbPos.Enabled = false;
                rbMobilePos.Enabled = false;
                rbTotem.Enabled = false;
                btOpenUi.Enabled = false;
                // Clearing the data source empties the POS list, since no run data is valid after
                // a failure.
                cmbPos.DataSource = null;
            }
            else
            {
                AppLogger.Info("POS started successfully");
                lbStatus.Text = "";
                lbStatus.ForeColor = defaultLabelColor;
                btStop.Enabled = true;
                btStart.Enabled = false;
                pbPosStopped.Visible = false;
                pbPosStarted.Visible = true;
                rbPos.Enabled = true;
                rbMobilePos.Enabled = true;
                btOpenUi.Enabled = true;
                cmbPos.Enabled = true;
                // Bind the POS list of this run, as the totem option does when it changes. After a
                // restart the user's current selection is kept while that POS is still listed.
                var selectedPosId = (cmbPos.SelectedItem as KeyValuePair<int, List<string>>?)?.Key;
                cmbPos.DisplayMember = "Key";
                cmbPos.ValueMember = "Value";
                // The lists are SortedDictionaries, so entries appear ordered by posId, with Key
                // shown and Value bound.
                rbTotem_CheckedChanged(rbTotem, EventArgs.Empty);
                var selectedIndex = cmbPos.Items.Cast<KeyValuePair<int, List<string>>>().ToList().FindIndex(p => p.Key == selectedPosId);
                if (selectedIndex >= 0)
                {
                    cmbPos.SelectedIndex = selectedIndex;
                }
                if (totemPosSaleTypes.Any())
                {
                    rbTotem.Enabled = true;
                }

                // A timeout takes priority over the plain failure warning; for example 180000 /
                // 60000 shows 3 minutes, along with the skipped-image count.
                if (imageDownloadTimedOut)
                {
                    MessageBox.Show(
                        $@"O download de imagens excedeu {ImageDownloadOverallTimeoutMs / 60000} minutos e foi interrompido. {failedImageDownloadCount} imagem(ns) foram ignoradas. O POS será iniciado sem elas.",
                        @"Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (failedImageDownloadCount > 0)
                {
                    MessageBox.Show(
                        $@"{failedImageDownloadCount} imagem(ns) não puderam ser baixadas após {MaxImageDownloadAttempts} tentativas. O POS será iniciado sem elas.",
                        @"Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                // Reset here so the next start reports only its own failures.
                failedImageDownloadCount = 0;
                imageDownloadTimedOut = false;
            }
            // Runs after both success and failure, giving back the menu control that Start
            // disabled.
            if (loginAccess.HierarchyId == null)
            {
                cmbMenus.Enabled = true;
                btGetMenus.Enabled = true;
            }
            else
            {
                comboFranchiseeMenus.Enabled = true;
            }
        }

        /// <summary>
        /// Kill(true) also ends child processes; a process field that was never set is skipped
        /// through the null-conditional.
        /// </summary>
        private void StopProcesses()
        {
            AppLogger.Info("Stopping POS processes");
            hvProcess?.Kill(true);
            chromeProcess?.Kill(true);
        }

        /// <summary>
        /// The client code is trimmed before the check but username and password are not, so a
        /// value of only spaces passes.
        /// </summary>
        private bool ValidateParameters()
        {
            if (string.IsNullOrEmpty(txtClientCode.Text.Trim()))
            {
                MessageBox.Show(@"Informe o código do cliente", @"ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (!IsInternal())
            {
                if (string.IsNullOrEmpty(txtUsername.Text))
                {
                    MessageBox.Show(@"Campo usuário precisa ser preenchido", @"ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (string.IsNullOrEmpty(txtPassword.Text))
                {
                    MessageBox.Show(@"Campo password precisa ser preenchido", @"ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            return true;
        }

        private string GetBaseUrl()
        {
            var clientCode = txtClientCode.Text.Trim();
            if (clientCode.StartsWith("http://") || clientCode.StartsWith("https://"))
            {
                return clientCode.TrimEnd('/');
            }
            var backofficePrefix = IsInternal() && cmbEnvironment.SelectedIndex == 1 ? "staging.vendor.example" : "prod.vendor.example";
            return $"https://{clientCode}.{backofficePrefix}";
        }

        private string GetChromeExecutablePath() => Path.Combine(baseDir, "chrome", "chrome.exe");

        private void AuthenticateWithOidc()
        {
            var baseUrl = GetBaseUrl();
            AppLogger.Info($"Starting OIDC authentication on backoffice: {baseUrl}");
            var authenticator = new OidcAuthenticator(GetChromeExecutablePath(), baseUrl, 300000);
            var authResult = authenticator.Authenticate();

            accessToken = authResult.AccessToken;
            // The token is treated as expired at 90% of its lifetime, truncated to whole seconds;
            // for example ExpiresIn 3600 gives 3240 seconds.
            validThrough = DateTime.Now.AddSeconds((int)(authResult.ExpiresIn * 0.9));
            AppLogger.Info("OIDC authentication completed");
        }

        /// <summary>
        /// Throws when there is no token or validThrough has passed; the message asks the user to
        /// authenticate again.
        /// </summary>
        private void EnsureAuthenticated()
        {
            if (accessToken == null || validThrough <= DateTime.Now)
            {
                throw new Exception(@"Sessão expirada. Clique em ""Autenticar"" novamente.");
            }
        }

        /// <summary>
        /// Internal mode cannot repeat the browser login here and only checks the stored token;
        /// customer mode posts PerformLogin again with the form's credentials.
        /// </summary>
        private void ReauthenticateForRequest()
        {
            if (IsInternal())
            {
                EnsureAuthenticated();
            }
            else
            {
                PerformLogin();
            }
        }

        /// <summary>
        /// The file sits under baseDir, next to the logs and server data.
        /// </summary>
        private string GetSavedCredentialsFileName() => Path.Combine(baseDir, ".savedCredentials");
    }
}
