/*
 * Clears old kiosk images and then installs a store's configuration bundles, and is meant to run
 * on a BackgroundWorker that gets progress at 65, 70 and 80. Image paths are read from a totem
 * config JSON and deleted under htdocsDir, but only when they resolve inside that directory. The
 * store configuration zip is fetched in two requests: an authenticated call whose 302 body holds a
 * quoted presigned URL, then a download from that URL. totemConfig.json is saved before bundlesDir
 * is pruned and is handed back after extraction.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Data;
using System.Data.SQLite;
namespace MenuTester
{
    public partial class MainForm : Form
    {
        private void DeleteOldTotemImages(BackgroundWorker worker, string totemJsonPath)
        {
            worker.ReportProgress(65, "Apagando imagens antigas");

            // Ensure totemConfig.json exists
            string dir = Path.GetDirectoryName(totemJsonPath);

            // Writing "{}" to a missing file lets deserialization yield an empty object, so every
            // check below fails and nothing is deleted.
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            if (!File.Exists(totemJsonPath))
            {
                File.WriteAllText(totemJsonPath, "{}");
            }

            var filesToBeDeleted = new List<string>();
            // Extract image names from totemConfig.json
            dynamic totemConfig = JsonConvert.DeserializeObject(File.ReadAllText(totemJsonPath));

            // banner.images is expected to be an array whose entries carry a name, and payments an
            // object whose property values each carry a name.
            if (totemConfig.banner != null && totemConfig.banner.images != null)
            {
                foreach (var banner in totemConfig.banner.images)
                {
                    filesToBeDeleted.Add(banner.name.ToString());
                }
            }

            if (totemConfig.payments != null)
            {
                foreach (var payment in totemConfig.payments)
                {
                    var paymentName = ((JProperty)payment).Value["name"].ToString();
                    filesToBeDeleted.Add(paymentName);
                }
            }

            if (totemConfig.images != null)
            {
                // Here the property values themselves are the image paths.
                foreach (var image in ((IEnumerable)totemConfig.images).Cast<JProperty>())
                {
                    filesToBeDeleted.Add(image.Value.ToString());
                }
            }

            foreach(var file in filesToBeDeleted)
            {
                // The names are rooted at the web root ("/sui/images/..."), so the leading separator is
                // dropped to keep Path.Combine from discarding htdocsDir.
                string fileFullPath = Path.Combine(htdocsDir, file.TrimStart('/'));
                // A name such as "../x" resolves outside htdocsDir and is skipped, and missing
                // files are ignored rather than throwing.
                if (IsInsideDirectory(htdocsDir, fileFullPath) && File.Exists(fileFullPath))
                {
                    File.Delete(fileFullPath);
                }
            }
        }

        /// <summary>
        /// A trailing separator is added to the base first, so for a base of "C:\web" the path
        /// "C:\web2\a.png" fails the check while "C:\web\a.png" passes. An empty base means the
        /// current directory, and the prefix test ignores case.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                !baseFull.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        private void DownloadStoreLoaders(BackgroundWorker worker)
        {
            AppLogger.Info($"Starting store loaders download: {selectedStoreCode}");
            worker.ReportProgress(70, "Buscando configurações da loja");

            // Download store configuration
            byte[] zipData = DownloadStoreConfigZip();

            // Backup totemConfig.json
            byte[] totemConfigBackup = BackupTotemConfig();

            // Clean bundles directory
            CleanBundlesDirectory();

            // When extraction throws, the finally block still runs and the exception then
            // propagates, so the success log and the 80 progress are skipped.
            try
            {
                // Extract and process bundles
                ExtractAndProcessBundles(zipData);
            }
            finally
            {
                // Restore totemConfig.json, also when extraction fails
                RestoreTotemConfig(totemConfigBackup);
            }

            AppLogger.Info("Store loaders extracted and processed successfully");
            worker.ReportProgress(80, "Descompactando configurações da loja");
        }

        private byte[] DownloadStoreConfigZip()
        {
            var client = new RestClient(GetBaseUrl());
            var request = new RestRequest($"/global/storeConfig/{selectedStoreCode}?pos_version={posConfig.posVersion}", Method.GET);
            request.AddParameter("Authorization", $"Bearer {accessToken}", ParameterType.HttpHeader);
            var response = client.Get(request);

            // Only a 302 counts as success here. Any other status throws, 200 included.
            if (response.StatusCode != HttpStatusCode.Found)
            {
                throw new Exception("Erro buscando configurações da loja");
            }

            // Follow the presigned URL
            string presignedUrl = Encoding.UTF8.GetString(response.RawBytes);
            presignedUrl = presignedUrl.Substring(1, presignedUrl.Length - 2); // Remove quotes
            request = new RestRequest(presignedUrl, Method.GET);
            response = client.Get(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception("Erro baixando configurações da loja");
            }

            return response.RawBytes;
        }

        private byte[] BackupTotemConfig()
        {
            string totemConfigPath = Path.Combine(bundlesDir, "internalorder", "totemConfig.json");
            if (File.Exists(totemConfigPath))
            {
                return File.ReadAllBytes(totemConfigPath);
            }
            return null;
        }

        private void CleanBundlesDirectory()
        {
            // Only subfolders with these names survive, compared without regard to case, and each
            // other folder is deleted with all its contents.
            HashSet<string> whitelist = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "bohpump", "fiscalwrapper", "storecfg", "topic-client", "chrome", "apache-comp", "hvmon", "sat"
        };

            // Only subdirectories are examined, so loose files at the top of bundlesDir are kept.
            foreach (string subDir in Directory.GetDirectories(bundlesDir))
            {
                string dirName = Path.GetFileName(subDir);
                if (!whitelist.Contains(dirName))
                {
                    Directory.Delete(subDir, true);
                   
                }
            }
        }
    }
}
