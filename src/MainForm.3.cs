/*
 * Lists a franchisee's unpublished menus and, on a BackgroundWorker, has the server build a
 * store's menu database, then downloads and unpacks it. DownloadProductDatabase runs the steps in
 * order: authenticate, get a download URL from GenerateMenuUrl, fetch the ZIP, and extract it into
 * posUiDir and databasesDir. The URL comes from the async endpoint, which is polled by job id, or
 * from the older sync endpoint when the async one answers 404. Every request builds its Bearer
 * header from the shared accessToken field, and the request body comes from the selected store,
 * menu and franchisee-menu fields.
 */
using Newtonsoft.Json;
using RestSharp;
using System.ComponentModel;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace MenuTester
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Returns an empty list when the response is an empty JSON array.
        /// </summary>
        private List<FranchiseeMenu> GetFranchiseeMenus()
        {
            string text = GetBaseUrl();
            RestClient client = new RestClient(text);
            string resource = "/panel/franchiseeMenu";
            RestRequest restRequest = new RestRequest(resource, Method.GET);
            restRequest.AddParameter("Authorization", "Bearer " + accessToken, ParameterType.HttpHeader);
            IRestResponse response = client.Get(restRequest);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception("Erro interno buscando menus do franqueado.");
            }

            // Reads a JSON array of groups, each holding a franchiseeMenus array.
            dynamic franchiseeMenus = JsonConvert.DeserializeObject(new UTF8Encoding().GetString(response.RawBytes));
            List<FranchiseeMenu> list = new List<FranchiseeMenu>();
            foreach (dynamic item in franchiseeMenus)
            {
                string text2 = (string)item.name;
                foreach (dynamic item2 in item.franchiseeMenus)
                {
                    // Keeps only menus whose status is not "published". A group "Sul" with menus
                    // "Verão" (draft) and "Inverno" (published) yields one entry, labelled "Sul -
                    // Verão" and carrying the group id.
                    if ((string)item2.status != "published")
                    {
                        list.Add(new FranchiseeMenu((int)item2.id, text2 + " - " + (string)item2.name, (int)item.id));
                    }
                }
            }

            return list;
        }
        /// <summary>
        /// Progress goes 0, 30, 40 to 50 while polling, 50, then 60. Any step that throws ends the
        /// run, and no later step runs.
        /// </summary>
        private void DownloadProductDatabase(BackgroundWorker worker)
        {
            AppLogger.Info($"Starting menu download - store: {selectedStoreCode} (id: {selectedStoreId}), menuId: {selectedMenu}");
            RestClient client = new RestClient(GetBaseUrl());

            worker.ReportProgress(0, "Autenticando");
            // Runs before the requests below that send accessToken.
            ReauthenticateForRequest();

            worker.ReportProgress(30, "Gerando cardápio da loja");
            AppLogger.Info("Generating menu URL");
            string menuUrl = GenerateMenuUrl(client, worker);
            AppLogger.Info($"Menu URL generated: {menuUrl}");

            worker.ReportProgress(50, "Baixando Cardápio");
            AppLogger.Info("Downloading menu ZIP");
            byte[] zipBytes = DownloadMenuZip(client, menuUrl);
            // Integer division, so 1500 bytes logs as 1 KB and anything under 1024 bytes logs as
            // 0.
            AppLogger.Info($"Menu ZIP downloaded ({zipBytes.Length / 1024} KB)");

            worker.ReportProgress(60, "Descompactando cardápio");
            AppLogger.Info("Extracting menu ZIP");
            ExtractMenuZip(zipBytes);
            AppLogger.Info("Menu extracted successfully");

            // Blocks the worker thread for two seconds before it returns.
            Thread.Sleep(2000);
        }

        private string GenerateMenuUrl(RestClient client, BackgroundWorker worker)
        {
            dynamic sendModel = new System.Dynamic.ExpandoObject();
            sendModel.storeId = selectedStoreId;
            sendModel.userId = loginAccess.UserId;
            sendModel.menuId = selectedMenu;
            // franchiseeMenuId goes into the JSON only when HierarchyId has a value. Otherwise the
            // property is left out, not sent as null.
            if (loginAccess.HierarchyId.HasValue)
                sendModel.franchiseeMenuId = selectedFranchiseeMenu;

            string jsonToSend = JsonConvert.SerializeObject(sendModel);

            RestRequest request = new RestRequest("/panel/menuVersion/generateDatabaseAsync", Method.POST);
            request.AddParameter("Authorization", "Bearer " + accessToken, ParameterType.HttpHeader);
            request.AddParameter("application/json; charset=utf-8", jsonToSend, ParameterType.RequestBody);

            IRestResponse response = client.Post(request);

            // Compatibilidade: servidor antigo nao tem o endpoint async
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // Sends the same JSON body again, to the older endpoint.
                return GenerateMenuUrlSync(client, jsonToSend);
            }

            return GenerateMenuUrlAsync(client, response, worker);
        }

        private string GenerateMenuUrlSync(RestClient client, string jsonToSend)
        {
            RestRequest request = new RestRequest("/panel/menuVersion/generateDatabase", Method.POST);
            request.AddParameter("Authorization", "Bearer " + accessToken, ParameterType.HttpHeader);
            request.AddParameter("application/json; charset=utf-8", jsonToSend, ParameterType.RequestBody);

            IRestResponse response = client.Post(request);
            ValidateGenerateDatabaseResponse(response);

            string resultUrl = new UTF8Encoding().GetString(response.RawBytes);
            // The body is taken as a quoted string. Dropping the first and last character turns
            // "\"/files/m.zip\"" into /files/m.zip.
            return resultUrl.Substring(1, resultUrl.Length - 2);
        }

        private string GenerateMenuUrlAsync(RestClient client, IRestResponse response, BackgroundWorker worker)
        {
            // Checks the first POST's response before reading jobId from its JSON body.
            ValidateGenerateDatabaseResponse(response);

            dynamic generation = JsonConvert.DeserializeObject(new UTF8Encoding().GetString(response.RawBytes));
            int jobId = (int)generation.jobId;

            // 40%: enfileirado no servidor; o poll atualiza de 40% a 50%
            worker.ReportProgress(40, "Aguardando geração do cardápio");

            return PollGenerateDatabaseAsync(client, jobId, worker);
        }

        private byte[] DownloadMenuZip(RestClient client, string menuUrl)
        {
            // menuUrl is used as the resource on the client that already holds the base URL.
            RestRequest menuRequest = new RestRequest(menuUrl, Method.GET);
            IRestResponse menuResponse = client.Get(menuRequest);

            // Any status but 200 throws, so a redirect or partial content counts as failure.
            if (menuResponse.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception("Erro interno baixando cardápio.");
            }

            // The whole ZIP stays in memory, and the caller's extraction reads from it.
            return menuResponse.RawBytes;
        }

        private void ExtractMenuZip(byte[] zipBytes)
        {
            // One 5 MB buffer serves all entries. Each entry is still copied whole into its own
            // MemoryStream before it is written.
            byte[] buffer = new byte[5 * 1024 * 1024];

            using (MemoryStream zippedStream = new MemoryStream(zipBytes))
            {
                using (ZipArchive zipArchive = new ZipArchive(zippedStream, ZipArchiveMode.Read))
                {
                    // Entries are handled in archive order, which decides which same-named file is
                    // written last.
                    foreach (ZipArchiveEntry entry in zipArchive.Entries)
                    {
                        using (Stream extractedStream = entry.Open())
                        {
                            using (MemoryStream memStream = new MemoryStream())
                            {
                                int bytesRead = extractedStream.Read(buffer, 0, buffer.Length);
                                while (bytesRead > 0)
                                {
                                    memStream.Write(buffer, 0, bytesRead);
                                    bytesRead = extractedStream.Read(buffer, 0, buffer.Length);
                                }
                                // entry.Name drops any folder path, so entries are flattened.
                                // Entries with the same name overwrite each other, and the last
                                // one wins. Existing files are always replaced. A folder entry has
                                // an empty name and writes nothing.
                                if (entry.Name == "ScreenLayout.xml")
                                    System.IO.File.WriteAllBytes(Path.Combine(posUiDir, entry.Name), memStream.ToArray());
                                else if (entry.Name != "")
                                    System.IO.File.WriteAllBytes(Path.Combine(databasesDir, entry.Name), memStream.ToArray());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Polls the job's status path, reporting progress from 40 to 50 under the same label as
        /// before. The two messages are the error texts for a failed status query and for a failed
        /// generation.
        /// </summary>
        private string PollGenerateDatabaseAsync(RestClient client, int jobId, BackgroundWorker worker)
        {
            return LongPolling(
                client,
                $"/panel/menuVersion/generateDatabaseAsync/{jobId}",
                "Erro interno consultando status da geração do cardápio.",
                "Erro na geração do cardápio.",
                worker,
                "Aguardando geração do cardápio",
                40, 50, 600, 3, 30);
        }
    }
}
