/*
 * Prepares and drives a local test environment for a selected store menu. Image hashes are sent to
 * a permission endpoint, the returned links are downloaded in parallel under a concurrency cap,
 * and every failed hash is handed back so the caller can run another pass. Local SQLite files are
 * reset: old database, backup and journal files are removed, then users.db and posctrl.db are
 * reseeded with one row set per POS id from the union of allPosSaleTypes and totemPosSaleTypes.
 * The form then starts hv.exe and a browser pointed at the local UI, and fetches menus on a
 * BackgroundWorker.
 */
using System.Net;
using System.Data.Common;
using System.Diagnostics;
using System.IO.Compression;
using System.ComponentModel;
using Microsoft.VisualBasic;
using System.Data.SQLite;
using System.Text;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MenuTester;

public partial class MainForm : Form
{
    /// <summary>
    /// Downloads images concurrently with retry support for failed downloads.
    /// Returns list of image hashes that failed to download (to be retried).
    /// </summary>
    private List<string> DownloadImages(RestClient client, List<string> imageHashes, 
        Dictionary<string, byte[]> imagesData, BackgroundWorker worker, 
        CancellationToken cancellationToken)
    {
        // Request permission to download
        var pRequest = new RestRequest($"/panel/update/{selectedStoreCode}/getDownloadImagePermission");
        // The access token travels as a Bearer Authorization header on the permission request
        // only; the image requests built later carry no such header themselves.
        pRequest.AddParameter("Authorization", $"Bearer {accessToken}", ParameterType.HttpHeader);
        // The body holds the full requested hash list plus the selected menu. The reply is read
        // below as a JSON array whose entries each carry imageHash and link.
        string jsonPBody = JsonConvert.SerializeObject(new { imageHashes = imageHashes, menuId = selectedMenu }, 
            Formatting.None);
        pRequest.AddParameter("application/json; charset=utf-8", jsonPBody, ParameterType.RequestBody);
        
        // This Post is synchronous, so it blocks the calling thread until the permission reply
        // arrives.
        IRestResponse pResponse = client.Post(pRequest);
        if (pResponse.StatusCode != HttpStatusCode.OK)
        {
            // A status of 0 means no HTTP response was received at all. Both branches only differ
            // in the log text and return the whole input list.
            if ((int)pResponse.StatusCode == 0) // 0 = no connection (DNS, timeout, etc.) - retry all
            {
                AppLogger.Error($"No connection when requesting image download permission (status 0) - retrying all {imageHashes.Count} images");
            }
            else
            {
                AppLogger.Error($"HTTP {(int)pResponse.StatusCode} error requesting image download permission - retrying all {imageHashes.Count} images");
            }
            return imageHashes; // Return all hashes for retry
        }

        // The raw bytes are decoded as UTF-8 into a dynamic JSON value. An entry lacking imageHash
        // or link fails at runtime when it is read in the loop.
        dynamic permissionData = JsonConvert.DeserializeObject(new UTF8Encoding().GetString(pResponse.RawBytes));
        
        // Collect links to download (deduplicate by hash)
        int linkCount = 0;
        HashSet<string> uniqueImageLinks = new HashSet<string>();
        var imageLinks = new List<(string link, string hash)>();  // Tuple: (link to download, destination hash)
        
        // For example, entries with hashes A, A and B, where B is already in imagesData, give
        // linkCount 3 and a single download for A.
        foreach (var link in permissionData)
        {
            linkCount++;
            string imageHash = (string)link.imageHash;
            // Hashes already stored by an earlier pass are skipped, so a retry pass fetches only
            // what is still missing.
            if (!imagesData.ContainsKey(imageHash))
            {
                // Deduplicate by hash - only download each unique image once
                if (uniqueImageLinks.Add(imageHash))
                {
                    imageLinks.Add((link: (string)link.link, hash: imageHash));
                }
            }
        }
        
        AppLogger.Info($"Permission response: {linkCount} entries, {imageLinks.Count} unique new to download");

        // Download tasks append to this shared list concurrently, always under imageDownloadLock.
        var toRetry = new List<string>();  // Collect hashes for retry
        
        // The semaphore caps in-flight downloads at MaxConcurrentImageDownloads. It is disposed
        // only after WhenAll, so every task has already released its slot.
        using (var throttler = new SemaphoreSlim(MaxConcurrentImageDownloads))
        {
            // ToArray starts all tasks at once. Each task then waits for a semaphore slot on its
            // own.
            var downloadTasks = imageLinks.Select(img => 
                DownloadSingleImageAsync(client, img.link, img.hash, 
                    throttler, imagesData, toRetry, worker, cancellationToken)).ToArray();
            
            // This blocks until every download ends. The awaits inside use ConfigureAwait(false),
            // so their continuations do not need this blocked thread's context.
            Task.WhenAll(downloadTasks).GetAwaiter().GetResult();
        }
        
        // A requested hash that the permission reply does not list is neither downloaded nor
        // returned here.
        return toRetry;
    }

    private async Task DownloadSingleImageAsync(RestClient client, string imageLink, 
        string imageHash, SemaphoreSlim throttler, Dictionary<string, byte[]> imagesData,
        List<string> toRetry, BackgroundWorker worker, CancellationToken cancellationToken)
    {
        // Wait for a slot to respect concurrency limit
        try
        {
            // If cancellation happens while waiting, no slot was taken. The method returns before
            // the try/finally, so Release is not called for a slot it never held.
            await throttler.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // List<T> is not thread-safe, so every append from concurrent tasks is serialized on
            // the shared lock.
            lock (imageDownloadLock)
            {
                toRetry.Add(imageHash);
            }
            return;
        }

        // From here the slot is held, and the finally below releases it exactly once on every exit
        // path.
        try
        {
            // The timeout applies per image request, so one slow image cannot hold its slot
            // indefinitely.
            var iRequest = new RestRequest(imageLink) { Timeout = ImageRequestTimeoutMs };
            IRestResponse iResponse;
            try
            {
                iResponse = await client.ExecuteGetAsync(iRequest, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                lock (imageDownloadLock)
                {
                    toRetry.Add(imageHash);
                }
                return;
            }
            catch (Exception ex)
            {
                // Any other exception thrown while sending is logged and the hash is queued for
                // the next pass instead of failing the whole batch.
                AppLogger.Error($"Image {imageHash} transport error - will retry", ex);
                lock (imageDownloadLock)
                {
                    toRetry.Add(imageHash);
                }
                return;
            }

            // A non-OK status is logged with its ResponseStatus and ErrorMessage, and the hash is
            // queued for retry.
            if (iResponse.StatusCode != HttpStatusCode.OK)
            {
                AppLogger.Info($"Image {imageHash} failed (status {(int)iResponse.StatusCode}, {iResponse.ResponseStatus}, {iResponse.ErrorMessage}) - will retry");
                lock (imageDownloadLock)
                {
                    toRetry.Add(imageHash);
                }
                return;
            }

            byte[] imageRawBytes = iResponse.RawBytes;
            
            // Thread-safe dictionary update
            int done;
            // The dictionary write and the count read share one lock, so done is a consistent
            // snapshot even while other tasks finish.
            lock (imageDownloadLock)
            {
                imagesData[imageHash] = imageRawBytes;
                done = imagesData.Count;
            }
            // The percentage stays fixed at 65 while only the text changes. Math.Min clamps the
            // count when imagesData holds more entries than totalImagesToDownload, for example 12
            // stored against 10 shows 10/10.
            worker.ReportProgress(65, $"Baixando imagens ({Math.Min(done, totalImagesToDownload)}/{totalImagesToDownload})");
        }
        finally
        {
            throttler.Release();
        }
    }

    /// <summary>
    /// users.db and posctrl.db are not in this list, so they survive and are reseeded by
    /// AddDatabaseUsers and CleanDatabases.
    /// </summary>
    private void DeleteOldDatabases()
    {
        // Delete main database files for individual files
        string[] individualDatabases = 
        {
            "fiscal_params.db",
            "fiscal_persistcomp.db",
            "ntaxcalc.db",
            "product.db",
            "tblservice.db",
            "discountcalc.db",
            "order.db0",
            "order.db1",
            "order.db2",
            "order.db3",
        };
        
        foreach (string db in individualDatabases)
        {
            string dbPath = Path.Combine(databasesDir, db);
            if (File.Exists(dbPath))
                File.Delete(dbPath);
        }

        // Delete other backup and WAL journal files using wildcard
        var dir = new DirectoryInfo(databasesDir);
       
        var wildcardDatabases = new[]
        {
            "*.bkp",
            "*-shm",
            "*-wal",
        };

        // Each pattern is enumerated lazily in databasesDir. EnumerateFiles throws
        // DirectoryNotFoundException if that directory does not exist.
        var allFiles = wildcardDatabases.SelectMany(dir.EnumerateFiles);

        foreach (var f in allFiles)
        {
            f.Delete();
        }
    }

    /// <summary>
    /// Replaces the seeded users in users.db inside one transaction, inserting one user per POS id
    /// from both sale-type maps.
    /// </summary>
    private void AddDatabaseUsers()
    {
        string connectionString = $"Data Source={Path.Combine(databasesDir, "users.db")}";
        using (var connection = new SQLiteConnection(connectionString))
        {
            connection.Open();

            // Start transaction
            using (var transaction = connection.BeginTransaction())
            {
                try
                {
                    using (var command = connection.CreateCommand())
                    {
                        // Rows with UserId from 1 to 999 are removed first; users outside that
                        // range are left as they are.
                        command.CommandText = "DELETE FROM Users WHERE UserId BETWEEN 1 AND 999;";
                        command.ExecuteNonQuery();
                    }

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "INSERT INTO Users (UserId, UserName, LongName, Password, Level, Status, AdmissionDate, PayRate, NfcUuid) VALUES (@UserId, @UserName, @LongName, @Password, @Level, @Status, @AdmissionDate, @PayRate, @NfcUuid)";

                        // Each regular POS id becomes a user whose UserName and LongName are the
                        // id itself. NfcUuid is a fixed prefix followed by the id, so id 5 ends in
                        // "5".
                        foreach (int userId in allPosSaleTypes.Keys.ToList())
                        {
                            command.Parameters.AddWithValue("@UserId", userId);
                            command.Parameters.AddWithValue("@UserName", userId); ;
                            command.Parameters.AddWithValue("@LongName", userId);
                            command.Parameters.AddWithValue("@Password", "40a699c467f37f3d4269dcf91ec67efa");
                            command.Parameters.AddWithValue("@Level", "30");
                            command.Parameters.AddWithValue("@Status", "0");
                            command.Parameters.AddWithValue("@AdmissionDate", "2019-06-17");
                            command.Parameters.AddWithValue("@PayRate", "8.5");
                            command.Parameters.AddWithValue("@NfcUuid", "40beed680ae37e26f3048f7a7310a2d" + userId.ToString());

                            command.ExecuteNonQuery();
                        }

                        // An id that appears in both the regular and the totem maps was inserted
                        // above, so it is skipped here.
                        foreach (int userId in totemPosSaleTypes.Keys.Except(allPosSaleTypes.Keys).ToList()) // for totem
                        {
                            command.Parameters.AddWithValue("@UserId", userId);
                            command.Parameters.AddWithValue("@UserName", userId); ;
                            command.Parameters.AddWithValue("@LongName", userId);
                            command.Parameters.AddWithValue("@Password", "40a699c467f37f3d4269dcf91ec67efa");
                            command.Parameters.AddWithValue("@Level", "30");
                            command.Parameters.AddWithValue("@Status", "0");
                            command.Parameters.AddWithValue("@AdmissionDate", "2019-06-17");
                            command.Parameters.AddWithValue("@PayRate", "8.5");
                            command.Parameters.AddWithValue("@NfcUuid", "40beed680ae37e26f3048f7a7310a2d" + userId.ToString());

                            command.ExecuteNonQuery();
                        }
                    }
                    // Commit happens only after both insert loops succeed.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Any failure rolls back the delete and every insert before the exception is
                    // rethrown, leaving the Users table unchanged.
                    transaction.Rollback();
                    throw ex;
                }
            }
        }
    }

    /// <summary>
    /// Resets posctrl.db in one transaction: it clears five session tables, then for each POS id
    /// writes one PosState row, one UserCount row, two CustomModel rows and three PosHistory rows.
    /// </summary>
    private void CleanDatabases()
    {
        string connectionString = $"Data Source={Path.Combine(databasesDir, "posctrl.db")}";
        using (var connection = new SQLiteConnection(connectionString))
        {
            connection.Open();

            // Start transaction
            using (var transaction = connection.BeginTransaction())
            {
                try
                {
                    using (var command = connection.CreateCommand())
                    {
                        // Several DELETE statements run from one command text.
                        command.CommandText = "DELETE FROM UserSession;DELETE FROM PosHistory;DELETE FROM UserCount;DELETE FROM CustomModel;DELETE FROM PosState;";
                        command.ExecuteNonQuery();
                    }

                    // The time is captured once, so business periods and most timestamps match
                    // across rows; @openTime below reads the clock again.
                    var now = DateTime.Now;
                    // Union removes duplicates. For example, regular {1, 2} and totem {2, 50} give
                    // [1, 2, 50].
                    var allPosIds = allPosSaleTypes.Keys.Union(totemPosSaleTypes.Keys).ToList();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "INSERT INTO PosState (PosId, State, BusinessPeriod, OperatorId, OpState, OperatorName, PodType, PosFunction, UserControlType) VALUES (@posId, @state, @businessPeriod, @operatorId, @opState, @operatorName, @podType, @posFunction, @userControlType)";
                        command.Parameters.AddWithValue("@state", 2);
                        command.Parameters.AddWithValue("@businessPeriod", now.ToString("yyyyMMdd"));
                        command.Parameters.AddWithValue("@opState", 2);
                        command.Parameters.AddWithValue("@podType", "FL");
                        command.Parameters.AddWithValue("@posFunction", "FL");
                        command.Parameters.AddWithValue("@userControlType", 1);
                        // These values are only placeholders; each loop pass overwrites the ones
                        // that vary per POS.
                        command.Parameters.AddWithValue("@posId", 0);
                        command.Parameters.AddWithValue("@operatorId", 0);
                        command.Parameters.AddWithValue("@operatorName", 0);
                        foreach (int pos in allPosIds)
                        {
                            // An id present in the totem map gets pod type TT even if it is also
                            // regular. A missing control type defaults to QSR, which maps to 1,
                            // and any other value maps to 2. A missing function defaults to FL.
                            var isTotem = totemPosSaleTypes.ContainsKey(pos);
                            var userControlType = posUserControlTypes.ContainsKey(pos) ? posUserControlTypes[pos] : "QSR";
                            var posFunction = posFunctions.ContainsKey(pos) ? posFunctions[pos] : "FL";
                            int userControlTypeInt = userControlType == "QSR" ? 1 : 2;
                            command.Parameters["@podType"].Value = isTotem ? "TT" : "FL";
                            command.Parameters["@posFunction"].Value = posFunction;
                            command.Parameters["@userControlType"].Value = userControlTypeInt;
                            command.Parameters["@posId"].Value = pos;
                            command.Parameters["@operatorId"].Value = pos;
                            command.Parameters["@operatorName"].Value = pos;
                            command.ExecuteNonQuery();
                        }
                    }
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "INSERT INTO UserCount (PosId, OperatorId, OperatorName, OperatorLevel, BusinessPeriod, InitialFloat, OpenTime, LastState) VALUES (@posId, @operatorId, @operatorName, @operatorLevel, @businessPeriod, @initialFloat, @openTime, @lastState)";
                        command.Parameters.AddWithValue("@operatorLevel", 30);
                        command.Parameters.AddWithValue("@businessPeriod", now.ToString("yyyyMMdd"));
                        command.Parameters.AddWithValue("@initialFloat", 0.0);
                        command.Parameters.AddWithValue("@openTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        command.Parameters.AddWithValue("@lastState", 2);
                        foreach (int pos in allPosIds)
                        {
                            command.Parameters.AddWithValue("@posId", pos);
                            command.Parameters.AddWithValue("@operatorId", pos);
                            command.Parameters.AddWithValue("@operatorName", pos);
                            command.ExecuteNonQuery();
                        }
                    }
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "INSERT INTO CustomModel (PosId, PropName, PropValue) VALUES (@posId, @propName, @propValue)";
                        // The first pass writes VOIDAUTH_SESSION_DISABLED=false for each POS.
                        // Clear then removes those parameters before the second property is
                        // written.
                        command.Parameters.AddWithValue("@propName", "VOIDAUTH_SESSION_DISABLED");
                        command.Parameters.AddWithValue("@propValue", "false");
                        foreach (int pos in allPosIds)
                        {
                            command.Parameters.AddWithValue("@posId", pos);
                            command.ExecuteNonQuery();
                        }
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@propName", "SIGNED_IN_USER");
                        foreach (int pos in allPosIds)
                        {
                            command.Parameters.AddWithValue("@posId", pos);
                            // The doubled braces are literal braces, so pos 7 yields {"UserName":
                            // "7", "LongName": "7", "Id": "7", "Level": "30"}.
                            command.Parameters.AddWithValue("@propValue", $"{{\"UserName\": \"{pos}\", \"LongName\": \"{pos}\", \"Id\": \"{pos}\", \"Level\": \"30\"}}");
                            command.ExecuteNonQuery();
                        }
                    }
                    using (var command = connection.CreateCommand())
                    {
                        // Each POS gets three history rows: state 0 with no user, state 2 with
                        // userState 0, and state 2 with userState 1. The last two carry the POS id
                        // as the user.
                        command.CommandText = "INSERT INTO PosHistory (PosId, State, BusinessPeriod, UserId, UserState, DateTime) VALUES (@posId, @state, @businessPeriod, @userId, @userState, @datetime)";
                        command.Parameters.AddWithValue("@state", 0);
                        command.Parameters.AddWithValue("@businessPeriod", now.ToString("yyyyMMdd"));
                        // DBNull.Value is passed so that the column is written as SQL NULL.
                        command.Parameters.AddWithValue("@userId", System.DBNull.Value);
                        command.Parameters.AddWithValue("@userState", 0);
                        command.Parameters.AddWithValue("@datetime", now.ToString("yyyy-MM-dd HH:mm:ss"));
                        foreach (int pos in allPosIds)
                        {
                            command.Parameters.AddWithValue("@posId", pos);
                            command.ExecuteNonQuery();
                        }
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@state", 2);
                        command.Parameters.AddWithValue("@businessPeriod", now.ToString("yyyyMMdd"));
                        command.Parameters.AddWithValue("@userState", 0);
                        command.Parameters.AddWithValue("@datetime", now.ToString("yyyy-MM-dd HH:mm:ss"));
                        foreach (int pos in allPosIds)
                        {
                            command.Parameters.AddWithValue("@posId", pos);
                            command.Parameters.AddWithValue("@userId", pos);
                            command.ExecuteNonQuery();
                        }
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@state", 2);
                        command.Parameters.AddWithValue("@businessPeriod", now.ToString("yyyyMMdd"));
                        command.Parameters.AddWithValue("@userState", 1);
                        command.Parameters.AddWithValue("@datetime", now.ToString("yyyy-MM-dd HH:mm:ss"));
                        foreach (int pos in allPosIds)
                        {
                            command.Parameters.AddWithValue("@posId", pos);
                            command.Parameters.AddWithValue("@userId", pos);
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback undoes the table clears as well, so a failed reseed leaves the
                    // previous session data in place.
                    transaction.Rollback();
                    throw ex;
                }
            }
        }
    }

    /// <summary>
    /// Launches hv.exe from the bin folder as a windowless child process and keeps it in hvProcess.
    /// </summary>
    private void StartHv()
    {
        AppLogger.Info("Starting hv.exe process");
        hvProcess = new Process();
        string batDir = Path.Combine(baseDir, "bin");
        string pythonDir = Path.Combine(baseDir, "python");
        string serverDataDir = Path.Combine(Path.Combine(baseDir, "data"), "server");
        hvProcess.StartInfo.FileName = Path.Combine(batDir, "hv.exe");
        hvProcess.StartInfo.CreateNoWindow = true;
        // Environment variables are only passed to a process started without the shell.
        hvProcess.StartInfo.UseShellExecute = false;
        // Set environment variables
        List<string> paths = new List<string> { pythonDir, Path.Combine(pythonDir, "bin"), Path.Combine(pythonDir, "lib"), Environment.GetEnvironmentVariable("PATH") };
        // The python directories are placed ahead of the inherited PATH, so they are searched
        // first. The entries are joined with the platform path separator.
        hvProcess.StartInfo.EnvironmentVariables["PATH"] = String.Join(Path.PathSeparator.ToString(), paths);
        hvProcess.StartInfo.EnvironmentVariables["DEBUG"] = "TRUE";
        hvProcess.StartInfo.EnvironmentVariables["PYTHONHOME"] = pythonDir;
        hvProcess.StartInfo.EnvironmentVariables["DATADIR"] = Path.Combine(baseDir, "data");
        hvProcess.StartInfo.EnvironmentVariables["HVLOGFILE"] = Path.Combine(serverDataDir, "logs", "hv.log");
        hvProcess.StartInfo.WorkingDirectory = Path.Combine(batDir);
        // The data directory is quoted so paths containing spaces stay a single argument.
        hvProcess.StartInfo.Arguments = $"--service --data \"{serverDataDir}\"";
        hvProcess.Start();
        // The process Id is only available after Start has succeeded.
        AppLogger.Info($"hv.exe started (PID: {hvProcess.Id})");
    }

    /// <summary>
    /// Shows each store as "Name (Code)", for example name Centro with code 042 becomes "Centro
    /// (042)".
    /// </summary>
    private void comboStores_Format(object sender, ListControlConvertEventArgs e)
    {
        var store = (Store)e.ListItem;
        string code = store.Code;
        string name = store.Name;
        e.Value = name + " (" + code + ")";
    }

    private string PrepareFreshChromeProfile()
    {
        // This local baseDir hides the form's baseDir field inside this method and points at a
        // folder under the temp directory.
        string baseDir = Path.Combine(Path.GetTempPath(), "menu-tester-chrome");

        // Clean up previous sessions (ignore locked ones)
        try
        {
            if (Directory.Exists(baseDir))
            {
                foreach (var sessionDir in Directory.GetDirectories(baseDir))
                {
                    // Session folders that cannot be deleted, for example one still used by a
                    // running browser, are silently left behind.
                    try { Directory.Delete(sessionDir, true); } catch (Exception) { }
                }
            }
            Directory.CreateDirectory(baseDir);
        }
        catch (Exception ex)
        {
            // A cleanup failure is only logged. The profile is still created below, and that call
            // can throw on its own.
            AppLogger.Error("Failed to clean Chrome profile root", ex);
        }

        // The "N" format gives 32 hex digits with no hyphens, so each launch gets its own new
        // folder.
        string profileDir = Path.Combine(baseDir, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(profileDir);
        return profileDir;
    }

    private void btOpenUi_Click(object sender, EventArgs e)
    {
        // The combo box items are KeyValuePair<int, List<string>> whose key is the POS id. This
        // cast fails when no item is selected.
        posId = ((KeyValuePair<int, List<string>>)cmbPos.SelectedItem).Key;

        // Close any previous Chrome window we started
        chromeProcess?.Kill(entireProcessTree: true);

        string chromeExe = Path.Combine(baseDir, "chrome", "chrome.exe");
        // Fresh profile per launch to avoid shared disk cache conflicts between sessions
        string profileDir = PrepareFreshChromeProfile();
        // The user data directory is quoted, so a temp path containing spaces stays a single
        // argument.
        string commonArgs = $"--user-data-dir=\"{profileDir}\" --disk-cache-size=1 --no-first-run --no-default-browser-check";

        string additionalArgs = "";
        string uiUrl = "http://localhost:8080/sui/?posid=";
        // Mobile keeps the POS page and appends a mobile flag after the id. Totem switches to the
        // totem page, which takes totemid. Otherwise the plain POS page is used, so for example
        // posId 3 becomes posid=3.
        if (rbMobilePos.Checked)
        {
            additionalArgs = "&mobile=true";
        }
        else if (rbTotem.Checked)
        {
            uiUrl = "http://localhost:8080/nti/?totemid=";
        }

        chromeProcess = new Process();
        chromeProcess.StartInfo.FileName = chromeExe;
        chromeProcess.StartInfo.Arguments = $"{commonArgs} {uiUrl}{posId}{additionalArgs}";
        chromeProcess.Start();
    }

    private void comboFranchiseeMenus_Format(object sender, ListControlConvertEventArgs e)
    {
        e.Value = ((FranchiseeMenu)e.ListItem).Name;
    }

    /// <summary>
    /// Fields stay disabled while a new BackgroundWorker, created on every click, fetches menus.
    /// WorkerReportsProgress must be true or ReportProgress throws.
    /// </summary>
    private void btGetMenus_Click(object sender, EventArgs e)
    {
        DisableAllFields();

        // Set up the Background Worker Events
        BackgroundWorker menusBackgroundWorker = new BackgroundWorker();
        menusBackgroundWorker.DoWork += new DoWorkEventHandler(GetMenusBackgroundWorkerOnDoWork);
        menusBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GetMenusBackgroundWorkerOnRunWorkerCompleted);
        menusBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(GetMenusBackgroundWorkerOnProgressChanged);
        menusBackgroundWorker.WorkerReportsProgress = true;

        // Start the asynchronous operation.
        menusBackgroundWorker.RunWorkerAsync();
    }

    /// <summary>
    /// BackgroundWorker raises this on the thread that started it. The percentage must fit
    /// progressBar's range, and UserState must be a string.
    /// </summary>
    private void GetMenusBackgroundWorkerOnProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        progressBar.Value = e.ProgressPercentage;
        lbStatus.Text = (string)e.UserState;
    }
}

internal static class Program
{
    /// <summary>
    /// Windows Forms requires the main thread to be single-threaded apartment.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        // Visual styles must be enabled before any control is created. Run blocks until the main
        // form closes.
        Application.EnableVisualStyles();
        Application.Run(new MainForm());
    }
}
