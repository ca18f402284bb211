using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Data.SQLite;
using Newtonsoft.Json;
using RestSharp;
using System.Threading;
using System.IO.Compression;

namespace MenuTester
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Polls the endpoint with a fresh GET on each attempt until the server answers 302 Found,
        /// whose body is returned as the result path. It throws on any other non-200 status, on a
        /// job status of ERROR, or once every attempt is used up. While the status is PROCESSING,
        /// it can map the job's fractional progress onto a worker's progress range.
        /// </summary>
        private string LongPolling(RestClient client, string endpoint, string pollingErrorMessage, string jobErrorMessage, BackgroundWorker worker = null, string progressMessage = null, int? progressStart = null, int? progressEnd = null, int maxPollingTimeInSeconds = 600, int pollingIntervalInSeconds = 3, int requestTimeoutInSeconds = 30)
        {
            // The attempt count comes from integer division: with the defaults, 600 / 3 gives 200
            // attempts.
            var pollingAttempts = maxPollingTimeInSeconds / pollingIntervalInSeconds;
            var timeoutMs = requestTimeoutInSeconds * 1000;

            for (var attempt = 0; attempt < pollingAttempts; attempt++)
            {
                // The wait comes before each request, so the first poll is sent one interval after
                // the call starts. Total elapsed time can exceed maxPollingTimeInSeconds by the
                // time the requests themselves take.
                System.Threading.Thread.Sleep(pollingIntervalInSeconds * 1000);

                var pollingRequest = new RestRequest(endpoint);
                pollingRequest.AddParameter("Authorization", "Bearer " + accessToken, ParameterType.HttpHeader);
                pollingRequest.Timeout = timeoutMs;

                IRestResponse pollingResponse = client.Get(pollingRequest);

                if (pollingResponse.StatusCode == System.Net.HttpStatusCode.Found)
                {
                    // The 302 body carries the path itself. Stray BOM characters, line breaks,
                    // quotes and backslashes are stripped from both ends so the caller receives a
                    // bare path.
                    string resultPath = System.Text.Encoding.UTF8.GetString(pollingResponse.RawBytes).Trim('\ufeff', '\r', '\n', '"', '\\');
                    return resultPath;
                }
                else if (pollingResponse.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new Exception(pollingErrorMessage);
                }

                // Only a 200 response reaches this line, and its JSON body is expected to carry a
                // status field. The comparison is made case-insensitive by upper-casing that
                // status.
                dynamic pollingResult = JsonConvert.DeserializeObject(new UTF8Encoding().GetString(pollingResponse.RawBytes));
                string pollingStatus = ((string)pollingResult.status).ToUpper();

                if (pollingStatus == "ERROR")
                {
                    throw new Exception(jobErrorMessage);
                }

                // Se estiver processando e tivermos um worker para reportar progresso
                if (pollingStatus == "PROCESSING" && worker != null && progressStart.HasValue && progressEnd.HasValue)
                {
                    double currentProgress = 0;

                    if (pollingResult.progress != null)
                    {
                        currentProgress = (double)pollingResult.progress;
                    }

                    int totalRange = progressEnd.Value - progressStart.Value;
                    // The job's fraction is scaled into the given range. For example, start 40,
                    // end 60 and progress 0.5 give 40 + (int)(0.5 * 20) = 50. A PROCESSING status
                    // with no progress field reports the start value.
                    int actualProgress = progressStart.Value + (int)(currentProgress * totalRange);

                    // Caps overshoot from a progress value above 1. For example, 1.5 in the range
                    // 40 to 60 gives 70, which is capped at 60.
                    if (actualProgress > progressEnd.Value)
                    {
                        actualProgress = progressEnd.Value;
                    }

                    worker.ReportProgress(actualProgress, progressMessage);
                }
            }

            // Reached only when every attempt returned 200 with a status other than ERROR.
            throw new Exception($"Tempo limite de {maxPollingTimeInSeconds} segundos atingido aguardando resposta.");
        }

        /// <summary>
        /// Gathers catalogue image needs from the product database, deletes old totem images, then
        /// fetches totem media from the server. That media is written into the totem config file
        /// and passed along with the image maps to the catalogue image sync. Progress stays at 65
        /// throughout this stage, and only the message changes.
        /// </summary>
        private void DownloadProductAndCategoryImages(BackgroundWorker worker)
        {
            AppLogger.Info("Starting image collection");
            worker.ReportProgress(65, "Buscando imagens");

            var productImageFiles = ReadProductImageHashes();
            var navigationImageFiles = ReadNavigationImageHashes();
            var totemConfigPath = Path.Combine(bundlesDir, "internalorder", "totemConfig.json");

            DeleteOldTotemImages(worker, totemConfigPath);

            worker.ReportProgress(65, "Baixando imagens");
            var imageClient = CreateImageRestClient();

            // The returned media dictionary is empty when the server has no totem media, and the
            // sync still runs with it.
            var totemConfig = BuildTotemMediaAndConfig(imageClient, totemConfigPath);
            SyncCatalogImages(imageClient, productImageFiles, navigationImageFiles, totemConfig, worker);
        }

        private Dictionary<string, List<int>> ReadProductImageHashes()
        {
            return ReadImageHashesByEntity(
                "select ProductCode, CustomParamValue from ProductCustomParams where CustomParamId = 'ImageHash'",
                "ProductCode");
        }

        private Dictionary<string, List<int>> ReadNavigationImageHashes()
        {
            return ReadImageHashesByEntity(
                "select NavId, CustomParamValue from NavigationCustomParams where CustomParamId = 'ImageHash'",
                "NavId");
        }

        /// <summary>
        /// Builds a reverse map from each CustomParamValue to every entity id that carries it. An
        /// image value shared by several products or navigation entries therefore appears once,
        /// with all of its owners listed. The entity id column must hold integers, because it is
        /// read with GetInt32.
        /// </summary>
        private Dictionary<string, List<int>> ReadImageHashesByEntity(string query, string entityIdColumn)
        {
            var result = new Dictionary<string, List<int>>();

            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(databasesDir, "product.db")))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = query;
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var entityId = reader.GetInt32(reader.GetOrdinal(entityIdColumn));
                            var imageFile = reader.GetString(reader.GetOrdinal("CustomParamValue"));

                            // The first row for an image value creates its list, and later rows
                            // with the same value append to that list.
                            if (!result.ContainsKey(imageFile))
                            {
                                result[imageFile] = new List<int>();
                            }

                            result[imageFile].Add(entityId);
                        }
                    }
                }
            }

            return result;
        }

        private RestClient CreateImageRestClient()
        {
            return new RestClient(GetBaseUrl()) { Timeout = ImageRequestTimeoutMs };
        }

        private Dictionary<string, List<string>> BuildTotemMediaAndConfig(RestClient client, string totemConfigPath)
        {
            // This dictionary is handed to BuildTotemConfig along with the fetched media, and the
            // same instance is returned to the caller.
            var media = new Dictionary<string, List<string>>();
            var totemMedia = FetchTotemMedia(client);

            if (totemMedia == null)
            {
                // When there is no totem media, the config file is neither built nor written.
                return media;
            }

            var totemConfig = BuildTotemConfig(totemMedia, media);
            WriteTotemConfig(totemConfigPath, totemConfig);

            return media;
        }

        private dynamic FetchTotemMedia(RestClient client)
        {
            var mediaRequest = new RestRequest($"/panel/update/{selectedStoreCode}/totemMedia?menuId={selectedMenu}");
            mediaRequest.AddParameter("Authorization", "Bearer " + accessToken, ParameterType.HttpHeader);
            var mediaResponse = client.Get(mediaRequest);

            // A 404 is treated as the store or menu having no totem media, not as a failure. Every
            // other non-200 status aborts.
            if (mediaResponse.StatusCode != System.Net.HttpStatusCode.OK && mediaResponse.StatusCode != System.Net.HttpStatusCode.NotFound)
            {
                throw new Exception("Erro interno.");
            }

            if (mediaResponse.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return null;
            }

            return JsonConvert.DeserializeObject(new UTF8Encoding().GetString(mediaResponse.RawBytes));
        }
    }
}
