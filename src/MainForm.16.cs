/*
 * Reads menu configuration files into MainForm's shared dictionaries, writes part of that data to
 * a SQLite database and downloads images. Loader XML files fill per-POS sale types, user control
 * types and functions. A JSON navigation file fills two matching indexes of nav ids, one keyed by
 * sale type then POS and one by POS then sale type. GetDefaultNavsByPos reads the first index and
 * SetDefaultDatabasesValues reads the second, so the JSON file must be read before either is
 * called. DownloadImagesWithRetries retries pending image hashes under one overall timeout and
 * leaves its failure count and timeout flag in shared fields.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Data.SQLite;
using System.Threading;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.IO.Compression;
using System.Runtime.ExceptionServices;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;
using RestSharp;

namespace MenuTester
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Stores nothing when the POS id is -1 or 0 or the pod type is empty; in those cases it
        /// returns before logging END. Results are keyed by POS id, so a later file for the same
        /// POS overwrites earlier values.
        /// </summary>
        private void FillSaleTypesFromLoaderFile(Stream fileStream, String fileName)
        {
            Console.WriteLine("BEGIN: Process of " + fileName + " file");
            int posId;
            string podType;
            dynamic saleTypes;
            XmlDocument loaderXml = new XmlDocument();
            loaderXml.Load(fileStream);
            posId = GetPosIdFromLoaderXml(loaderXml);
            if (posId == -1 || posId == 0)
            {
                return;
            }
            podType = GetPodTypeFromLoaderXml(loaderXml);
            if (podType == "")
            {
                return;
            }
            saleTypes = GetSaleTypesFromLoaderXml(loaderXml);
            
            // The user control type and POS function are stored for every pod type, before the pod
            // type picks which sale-type dictionary gets the entry.
            posUserControlTypes[posId] = GetUserControlTypeFromLoaderXml(loaderXml);
            posFunctions[posId] = GetPosFunctionFromLoaderXml(loaderXml);


            // Only pod type "TT" goes to totemPosSaleTypes and every other pod type goes to
            // allPosSaleTypes. This call writes only one of them, so an entry left in the other by
            // an earlier file is not removed.
            if (podType == "TT")
            {
                totemPosSaleTypes[posId] = saleTypes;
            }
            else
            {
                allPosSaleTypes[posId] = saleTypes;
            }
            Console.WriteLine("END: Process of " + fileName + " file");
        }

        /// <summary>
        /// Expects a JSON array of objects with POSId, SaleType and NavId, and writes each entry
        /// into both indexes so they hold the same pairs. If a (POSId, SaleType) pair repeats, the
        /// last NavId wins in both indexes.
        /// </summary>
        private void FillNavsBySaleTypeAndPosFromJsonFile(Stream fileStream, String fileName)
        {
            var serializer = new JsonSerializer();
            using (var sr = new StreamReader(fileStream))
            using (var jsonTextReader = new JsonTextReader(sr))
            {
                // The content is dynamic, so a missing key or a value that cannot convert to int
                // or string fails at runtime inside the loop.
                dynamic fileContent = serializer.Deserialize(jsonTextReader);
                Console.WriteLine("BEGIN: Process of reading " + fileName + " file");
                foreach (var navigationMap in fileContent)
                {
                    int posId = navigationMap["POSId"];
                    string saleType = navigationMap["SaleType"];
                    int navId = navigationMap["NavId"];
                    if (!navsIdBySaleTypeAndPosId.ContainsKey(saleType))
                    {
                        navsIdBySaleTypeAndPosId[saleType] = new Dictionary<int, int>();
                    }
                    navsIdBySaleTypeAndPosId[saleType][posId] = navId;
                    if (!navsIdByPosId.ContainsKey(posId))
                    {
                        navsIdByPosId[posId] = new Dictionary<string, int>();
                    }
                    navsIdByPosId[posId][saleType] = navId;
                }
                Console.WriteLine("END: Process of reading " + fileName + " file");
            }
        }

        /// <summary>
        /// Returns three POS-to-nav maps in a fixed order: Externa, Totem, Pedido. EI fills all
        /// three. TO then replaces Totem and fills any that are still empty, and DL then replaces
        /// Pedido the same way. With only TO and DL present: Externa = TO, Totem = TO, Pedido = DL.
        /// With EI and DL present: Externa = EI, Totem = EI, Pedido = DL. The maps are the same
        /// instances held in navsIdBySaleTypeAndPosId, so changing one changes the shared index.
        /// </summary>
        private List<Dictionary<int, int>> GetDefaultNavsByPos()
        {
            Dictionary<int, int> navIdByPosExterna = new Dictionary<int, int>();
            Dictionary<int, int> navIdByPosTotem = new Dictionary<int, int>();
            Dictionary<int, int> navIdByPosPedido = new Dictionary<int, int>();

            if (navsIdBySaleTypeAndPosId.ContainsKey("EI"))
            {
                navIdByPosExterna = navsIdBySaleTypeAndPosId["EI"];
                navIdByPosTotem = navsIdBySaleTypeAndPosId["EI"];
                navIdByPosPedido = navsIdBySaleTypeAndPosId["EI"];
            }
            if (navsIdBySaleTypeAndPosId.ContainsKey("TO"))
            {
                navIdByPosTotem = navsIdBySaleTypeAndPosId["TO"];

                if (navIdByPosExterna.Count == 0)
                {
                    navIdByPosExterna = navsIdBySaleTypeAndPosId["TO"];
                }
                if (navIdByPosPedido.Count == 0)
                {
                    navIdByPosPedido = navsIdBySaleTypeAndPosId["TO"];
                }
            }
            if (navsIdBySaleTypeAndPosId.ContainsKey("DL"))
            {
                navIdByPosPedido = navsIdBySaleTypeAndPosId["DL"];
                
                if (navIdByPosExterna.Count == 0)
                {
                    navIdByPosExterna = navsIdBySaleTypeAndPosId["DL"];
                }
                if (navIdByPosTotem.Count == 0)
                {
                    navIdByPosTotem = navsIdBySaleTypeAndPosId["DL"];
                }
            }
            // Any EI, TO or DL key fills Externa, so an empty Externa means none of the three sale
            // types was found.
            if (navIdByPosExterna.Count == 0)
            {
                throw new Exception("Configuração inválida do arquivo posSaleTypeNavigation.json");
            }

            List<Dictionary<int, int>> defaultNavsByPosTypeList = new List<Dictionary<int, int>> { navIdByPosExterna, navIdByPosTotem, navIdByPosPedido };
            return defaultNavsByPosTypeList;
        }

        /// <summary>
        /// Clears PosSaleTypeNavigation and inserts every (POS, sale type, nav) pair from
        /// navsIdByPosId inside one transaction. If any statement fails, the rollback keeps the
        /// table's previous rows and the exception is rethrown.
        /// </summary>
        private void SetDefaultDatabasesValues(BackgroundWorker worker)
        {
            worker.ReportProgress(90, "Preenchendo tabelas com valores padrão");

            using (SQLiteConnection connection = new SQLiteConnection(@"Data Source=" + Path.Combine(databasesDir, @"product.db")))
            {
                connection.Open();
                SQLiteTransaction transaction = connection.BeginTransaction();
                try
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "DELETE FROM PosSaleTypeNavigation;";
                        command.ExecuteNonQuery();
                    }

                    // Insert data
                    using (var command2 = connection.CreateCommand())
                    {
                        command2.CommandText = "INSERT INTO PosSaleTypeNavigation (POSId, SaleType, NavId) VALUES (@POSId, @SaleType, @NavId)";

                        // Loops over a snapshot of the keys.
                        foreach (var posId in navsIdByPosId.Keys.ToList())
                        {
                            foreach (KeyValuePair<string, int> kvp in navsIdByPosId[posId])
                            {
                                command2.Parameters.AddWithValue("@POSId", posId);
                                command2.Parameters.AddWithValue("@SaleType", kvp.Key);
                                command2.Parameters.AddWithValue("@NavId", kvp.Value);

                                command2.ExecuteNonQuery();
                            }
                        }
                    }

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    throw e;
                }
            }
        }

        /// <summary>
        /// Removes duplicate hashes and resets the shared status fields. It then calls
        /// DownloadImages up to five times, passing only the hashes the previous call returned as
        /// still pending. Every call adds its results to the same downloadedImages dictionary and
        /// shares one token that cancels after ImageDownloadOverallTimeoutMs. Example: 100 hashes,
        /// the first attempt leaves 8 and the second leaves 0, so the check at the start of the
        /// third attempt ends the loop.
        /// </summary>
        private Dictionary<string, byte[]> DownloadImagesWithRetries(RestClient client,
                                                                     List<string> imageHashes,
                                                                     BackgroundWorker worker)
        {
            imageHashes = imageHashes.Distinct().ToList();
            failedImageDownloadCount = 0;
            imageDownloadTimedOut = false;
            totalImagesToDownload = imageHashes.Count;

            int totalImages = imageHashes.Count;
            var overallWatch = Stopwatch.StartNew();
            AppLogger.Info($"Image download starting: {totalImages} images, up to {MaxConcurrentImageDownloads} concurrent");

            Dictionary<string, byte[]> downloadedImages = new Dictionary<string, byte[]>();

            using (var overallCts = new CancellationTokenSource(ImageDownloadOverallTimeoutMs))
            {
                const int maxAttempts = 5;
                for (int attempt = 0; attempt < maxAttempts; attempt++)
                {
                    // Stops early when nothing is pending or the overall timeout has already
                    // fired, without starting another attempt.
                    if (imageHashes.Count == 0 || overallCts.IsCancellationRequested)
                    {
                        break;
                    }

                    AppLogger.Info($"Image download - attempt {attempt + 1}/{maxAttempts} ({imageHashes.Count} pending images)");
                    imageHashes = DownloadImages(client, imageHashes, downloadedImages, worker, overallCts.Token);
                    if (imageHashes.Count > 0)
                    {
                        AppLogger.Info($"Attempt {attempt + 1}/{maxAttempts} done: {imageHashes.Count} images will be retried");
                    }
                }
                // The timeout state is read here, before the token source is disposed at the end
                // of the using block.
                imageDownloadTimedOut = overallCts.IsCancellationRequested;
            }

            overallWatch.Stop();
            // Hashes still pending after the loop count as failed, whether the attempts ran out or
            // the timeout fired.
            failedImageDownloadCount = imageHashes.Count;
            if (imageDownloadTimedOut)
            {
                // Integer division drops fractions; for example, 90500 ms is logged as 90 s.
                int timeoutSeconds = ImageDownloadOverallTimeoutMs / 1000;
                AppLogger.Error($"Image download exceeded {timeoutSeconds}s overall timeout " +
                                 $"- dropped {imageHashes.Count} remaining images: {string.Join(", ", imageHashes)}", null);
            }
            else if (imageHashes.Count > 0)
            {
                // The literal 5 equals maxAttempts.
                AppLogger.Error($"Failed to download {imageHashes.Count} images after {5} attempts: {string.Join(", ", imageHashes)}", null);
            }
            AppLogger.Info($"Image download finished in {overallWatch.ElapsedMilliseconds} ms: " +
                            $"{downloadedImages.Count} ok, {imageHashes.Count} failed (of {totalImages}), " +
                            $"timedOut={imageDownloadTimedOut}");

            return downloadedImages;
        }
    }
}
