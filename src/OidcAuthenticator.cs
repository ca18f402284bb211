/*
 * Signs a user in to the back office through the browser and returns the access token.
 * Authenticate reads the server's OpenID discovery document and builds a one-time verifier,
 * challenge and state. It opens Chrome on the authorization address and blocks until the loopback
 * HttpListener gets the redirect or timeoutMs passes. It then trades the code and the verifier at
 * the token endpoint for the token. RandomBytes, Base64Url and GetFreePort build the one-time
 * values and the redirect address, and nothing is kept between calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using MenuTester.models.response;
using Newtonsoft.Json;
using RestSharp;

namespace MenuTester.models.response
{
    /// <summary>
    /// Filled from the access_token and expires_in fields of the token endpoint's JSON answer;
    /// ExpiresIn is a count of seconds, as OAuth token answers give it.
    /// </summary>
    public class OidcAuthResult
    {
        public string AccessToken { get; set; }
        public int    ExpiresIn   { get; set; }
    }
}

namespace MenuTester
{
    /// <summary>
    /// OpenID Connect sign-in in the browser: authorization code flow with PKCE and a loopback
    /// redirect to an HttpListener on 127.0.0.1.
    /// </summary>
    public class OidcAuthenticator
    {
        /// <summary>
        /// Sent both in the authorization address and in the token request; the server ties the
        /// code to this id, so the two must match.
        /// </summary>
        private const string ClientId = "menu-tester";
        private readonly string chromeExecutablePath;
        private readonly string baseUrl;
        /// <summary>
        /// Passed to Task.Wait while the browser sign-in is awaited, so -1 waits without limit.
        /// </summary>
        private readonly int timeoutMs;

        public OidcAuthenticator(string chromeExecutablePath, string baseUrl, int timeoutMs)
        {
            this.chromeExecutablePath = chromeExecutablePath;
            this.baseUrl = baseUrl;
            this.timeoutMs = timeoutMs;
        }

        /// <summary>
        /// Blocks the calling thread for the whole sign-in and throws a plain Exception at each
        /// failed step: discovery, browser timeout, an error or bad state in the redirect, or the
        /// token request. Steps must keep this order, since the token request needs the code and
        /// the redirect address made earlier.
        /// </summary>
        public OidcAuthResult Authenticate()
        {
            var client = new RestClient(baseUrl);
            // The discovery path is relative to baseUrl, so baseUrl must be the server root; the
            // two endpoints used later come from this answer.
            var discoveryResponse = client.Get(new RestRequest("/.well-known/openid-configuration", Method.GET));
            if (discoveryResponse.StatusCode != HttpStatusCode.OK)
                throw new Exception("Erro buscando configuração de autenticação do backoffice.");
            dynamic discovery = JsonConvert.DeserializeObject(discoveryResponse.Content);

            // 32 random bytes give 44 Base64 characters with one '=' of padding, so the verifier
            // is 43 characters long, the shortest a PKCE verifier may be.
            string codeVerifier = Base64Url(RandomBytes(32));
            string codeChallenge;
            using (var sha = SHA256.Create())
                codeChallenge = Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(codeVerifier)));
            // 16 bytes give 22 characters after the padding is trimmed; the redirect must bring
            // this value back unchanged.
            string state = Base64Url(RandomBytes(16));
            // The trailing slash is needed because HttpListener prefixes must end in '/'.
            string redirectUri = $"http://127.0.0.1:{GetFreePort()}/";

            // state and codeChallenge are Base64Url, whose characters need no escaping in a query
            // string; the endpoint from discovery is taken as having no query of its own.
            string authorizeUrl = (string)discovery.authorization_endpoint
                + "?response_type=code&scope=openid"
                + "&client_id=" + Uri.EscapeDataString(ClientId)
                + "&redirect_uri=" + Uri.EscapeDataString(redirectUri)
                + "&state=" + state
                + "&code_challenge=" + codeChallenge + "&code_challenge_method=S256";

            string code;
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(redirectUri);
                // The listener starts before the browser does, so the redirect cannot arrive
                // before anything is listening for it.
                listener.Start();
                // A new profile directory per call makes Chrome start its own instance with no
                // saved session, rather than passing the address to a Chrome already open, so the
                // returned Process is the window the finally block ends.
                string profileDir = Path.Combine(Path.GetTempPath(), "menu-tester-oidc", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(profileDir);
                var browser = Process.Start(chromeExecutablePath, $"--user-data-dir=\"{profileDir}\" --no-first-run \"{authorizeUrl}\"");
                try
                {
                    // Only the first request to the prefix is taken; its query carries the code,
                    // state or error.
                    var contextTask = listener.GetContextAsync();
                    // On timeout the exception leaves through the finally block, which closes the
                    // browser; the using then stops the listener.
                    if (!contextTask.Wait(timeoutMs))
                        throw new Exception("Tempo limite atingido aguardando a autenticação no navegador.");
                    var context = contextTask.Result;
                    var query = context.Request.QueryString;
                    // The page is sent before the query is checked, so the browser shows it even
                    // when the sign-in then fails.
                    byte[] page = Encoding.UTF8.GetBytes("<html><body>Autenticação concluída. Pode fechar esta janela.</body></html>");
                    context.Response.ContentType = "text/html; charset=utf-8";
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.Close();
                    if (query["error"] != null)
                        throw new Exception("Erro de autenticação: " + query["error"]);
                    // A state that differs from the one sent, or a missing code, means the
                    // redirect does not belong to this request.
                    if (query["state"] != state || string.IsNullOrEmpty(query["code"]))
                        throw new Exception("Resposta de autenticação inválida.");
                    code = query["code"];
                }
                finally
                {
                    // Runs on success and on failure; browser is null when Process.Start started
                    // no new process. Under net48 this is the ProcessExtensions form, so a browser
                    // that has already ended is no error.
                    browser?.Kill(true);
                }
            }

            var tokenRequest = new RestRequest((string)discovery.token_endpoint, Method.POST);
            tokenRequest.AddParameter("grant_type", "authorization_code");
            tokenRequest.AddParameter("code", code);
            // Must be the same address as in the authorization request, port included, or the
            // server refuses the code.
            tokenRequest.AddParameter("redirect_uri", redirectUri);
            tokenRequest.AddParameter("client_id", ClientId);
            // The original verifier proves this is the client that sent the challenge.
            tokenRequest.AddParameter("code_verifier", codeVerifier);
            var tokenResponse = client.Post(tokenRequest);
            if (tokenResponse.StatusCode != HttpStatusCode.OK)
                throw new Exception($"Erro obtendo token de acesso (HTTP {(int)tokenResponse.StatusCode}).");
            dynamic token = JsonConvert.DeserializeObject(tokenResponse.Content);
            return new OidcAuthResult { AccessToken = (string)token.access_token, ExpiresIn = (int)token.expires_in };
        }

        /// <summary>
        /// Uses the cryptographic generator, since the verifier and state must not be guessable.
        /// </summary>
        private static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return bytes;
        }

        /// <summary>
        /// Base64 made safe for addresses: '+' becomes '-', '/' becomes '_', and the '=' padding is
        /// dropped, e.g. bytes FB FF give "+/8=" and then "-_8".
        /// </summary>
        private static string Base64Url(byte[] bytes) =>
            Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>
        /// Binding port 0 lets the system pick a free port; the probe is stopped so the
        /// HttpListener can take that port next.
        /// </summary>
        private static int GetFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
