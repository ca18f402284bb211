/*
 * Authenticates against a backoffice REST API, caches the returned bearer token with a shortened
 * expiry, and can save the entered credentials encrypted to a file. PerformLogin sets accessToken
 * and validThrough, which GetLoginAccess later sends as a Bearer header, so login has to run
 * first. btRemoveCredentials_Click deletes the same file that PerformLogin writes. GetLoginAccess
 * builds the user's store list and calls GetFranchiseeMenus only for an independent group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using RestSharp;

namespace MenuTester
{
    public partial class MainForm : Form
    {
        private void PerformLogin()
        {
            // A cached token that has not reached its deadline is reused, so no request is sent.
            if (this.accessToken != null && this.validThrough > DateTime.Now)
                return;
            AppLogger.Info($"Authenticating on backoffice: {GetBaseUrl()} (user: {txtUsername.Text})");
            IRestResponse response = new RestClient(GetBaseUrl()).Post((IRestRequest) new RestRequest("/auth/login", Method.POST)
            {
                RequestFormat = DataFormat.Json
            }.AddParameter("application/json; charset=utf-8", (object) JsonConvert.SerializeObject((object) new
            {
                username = txtUsername.Text,
                password = txtPassword.Text
            }), ParameterType.RequestBody));
            // Any status other than 200 throws: 403 gets a message asking the user to check
            // username and password, and every other status gets a generic internal-error message.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    AppLogger.Error("Authentication denied (HTTP 403) for user " + txtUsername.Text, null);
                    throw new Exception("Erro de autenticação. Usuário e senha estão corretos?");
                }
                AppLogger.Error($"HTTP {(int) response.StatusCode} error during authentication", null);
                throw new Exception("Erro interno executando autenticação.");
            }
            AppLogger.Info("Login successful");
            // The body is decoded as UTF-8 and read dynamically, and the token sits under
            // accessToken.accessToken.
            dynamic obj = JsonConvert.DeserializeObject(new UTF8Encoding().GetString(response.RawBytes));
            this.accessToken = (string) obj.accessToken.accessToken;
            // The deadline is 90% of expiresIn, truncated to whole seconds: 3600 gives 3240, so
            // the token is renewed before the server expires it.
            this.validThrough = DateTime.Now.AddSeconds((double) (int) (obj.accessToken.expiresIn * 0.9));
            if (!this.cbSaveCredentials.Checked)
                return;
            // Only the client code is trimmed, and the encrypted text overwrites any earlier saved
            // file.
            string str1 = StringCipher.Encrypt(JsonConvert.SerializeObject((object) new Credentials(txtClientCode.Text.Trim(), txtUsername.Text, txtPassword.Text)), CryptoKey);
            File.WriteAllBytes(GetSavedCredentialsFileName(), new UTF8Encoding().GetBytes(str1));
        }

        private void btRemoveCredentials_Click(object sender, EventArgs e)
        {
            // Nothing happens when no credentials file exists.
            if (!File.Exists(GetSavedCredentialsFileName()))
                return;
            File.Delete(GetSavedCredentialsFileName());
        }

        private LoginAccess GetLoginAccess()
        {
            IRestResponse response = new RestClient(GetBaseUrl()).Get((IRestRequest) new RestRequest("/global/login-access", Method.GET).AddParameter("Authorization", (object) ("Bearer " + accessToken), ParameterType.HttpHeader));
            if (response.StatusCode != HttpStatusCode.OK)
                throw new Exception("Erro interno.");
            dynamic obj1 = JsonConvert.DeserializeObject(new UTF8Encoding().GetString(response.RawBytes));
            List<Store> storeList = new List<Store>();
            // A null hierarchy stops the method before any stores are read.
            if (obj1.hierarchy == null)
                throw new Exception("O usuário informado não tem permissão de acesso");
            // The hierarchy id is kept only for an independent group. Otherwise it stays null, and
            // the franchisee menus are neither fetched nor passed on.
            int? nullable = (bool) obj1.hierarchy.independentGroup ? new int?((int) obj1.hierarchy.id) : new int?();
            foreach (dynamic obj2 in (IEnumerable) obj1.stores)
                storeList.Add(new Store((int) obj2.id, obj2.code.ToString(), obj2.name.ToString()));
            List<FranchiseeMenu> franchiseeMenuList = null;
            if (nullable.HasValue)
                franchiseeMenuList = this.GetFranchiseeMenus();
            return new LoginAccess((int) obj1.userId, storeList, nullable, franchiseeMenuList);
        }
    }
}
