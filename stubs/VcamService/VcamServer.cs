// Stand-in for the maker's servers (plain stand-in): sign-in (OAuth 2 token endpoint), subscription check,
// the smartphone's selfie upload and the release files, on 127.0.0.1. Accounts are given when it starts;
// every subscription is inactive unless the caller of Activate (a test) makes it active.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;

namespace VcamService
{
    public class VcamServer : IDisposable
    {
        private class Account
        {
            public string Password;
            public bool Active;
        }

        private class Selfie
        {
            public bool Visited;
            public byte[] Photo;
        }

        private const string UploadPage = "<!DOCTYPE html><html><body><p>Take a selfie</p>"
            + "<input type=\"file\" accept=\"image/*\" capture=\"user\" onchange=\"fetch(location.href, {method: 'POST', body: this.files[0]})"
            + ".then(function () { document.body.innerHTML = 'Sent'; })\"></body></html>";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _releasesFolder;
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> _accessTokens = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> _refreshTokens = new Dictionary<string, Account>();
        private readonly Dictionary<string, Selfie> _selfies = new Dictionary<string, Selfie>();

        /// <param name="accounts">Login and password of each account</param>
        public VcamServer(int port, string releasesFolder, IDictionary<string, string> accounts)
        {
            BaseAddress = $"http://127.0.0.1:{port}";
            _releasesFolder = releasesFolder;
            foreach (var account in accounts)
            {
                _accounts.Add(account.Key, new Account { Password = account.Value });
            }
            _listener.Prefixes.Add(BaseAddress + "/");
        }

        public string BaseAddress { get; }

        public void Start()
        {
            _listener.Start();
            Task.Run(Listen);
        }

        /// <summary>Makes the account's subscription active.</summary>
        public void Activate(string login)
        {
            lock (_accounts) _accounts[login].Active = true;
        }

        /// <summary>Makes every access token issued so far stale; refresh tokens stay valid.</summary>
        public void ExpireAccessTokens()
        {
            lock (_accounts) _accessTokens.Clear();
        }

        public void Dispose() => _listener.Close();

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                var _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath.Trim('/').Split('/');
            try
            {
                byte[] body;
                using (var content = new MemoryStream())
                {
                    request.InputStream.CopyTo(content);
                    body = content.ToArray();
                }
                lock (_accounts)
                {
                    Route(request, response, path, body);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                response.StatusCode = 500;
            }
            response.Close();
        }

        private void Route(HttpListenerRequest request, HttpListenerResponse response, string[] path, byte[] body)
        {
            var post = request.HttpMethod == "POST";
            if (path.Length == 2 && path[0] == "o" && path[1] == "token" && post)
            {
                IssueToken(response, HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body)));
            }
            else if (path.Length == 2 && path[0] == "upload" && _selfies.TryGetValue(path[1], out var upload))
            {
                if (post)
                {
                    upload.Photo = body;
                }
                else
                {
                    upload.Visited = true;
                    Write(response, 200, "text/html", Encoding.UTF8.GetBytes(UploadPage));
                }
            }
            else if (path.Length == 2 && path[0] == "remote-face-win" && !post)
            {
                var file = Path.Combine(_releasesFolder ?? "", Path.GetFileName(path[1]));
                if (File.Exists(file)) Write(response, 200, "application/octet-stream", File.ReadAllBytes(file));
                else response.StatusCode = 404;
            }
            else if (!Authorized(request, out var account))
            {
                WriteJson(response, 401, new { detail = "Authentication credentials were not provided." });
            }
            else if (path.Length == 1 && path[0] == "subscription" && !post)
            {
                WriteJson(response, account.Active ? 200 : 402, new { status = account.Active ? "active" : "inactive" });
            }
            else if (path.Length == 1 && path[0] == "selfies" && post)
            {
                var code = Guid.NewGuid().ToString("N");
                _selfies.Add(code, new Selfie());
                WriteSelfie(response, code);
            }
            else if (path.Length >= 2 && path[0] == "selfies" && _selfies.TryGetValue(path[1], out var selfie) && !post)
            {
                if (path.Length == 2) WriteSelfie(response, path[1]);
                else if (path.Length == 3 && path[2] == "file" && selfie.Photo == null) response.StatusCode = 204;
                else if (path.Length == 3 && path[2] == "file") Write(response, 200, "image/jpeg", selfie.Photo);
                else response.StatusCode = 404;
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        private void IssueToken(HttpListenerResponse response, System.Collections.Specialized.NameValueCollection form)
        {
            Account account = null;
            if (form["grant_type"] == "password")
            {
                if (_accounts.TryGetValue(form["username"] ?? "", out var candidate) && candidate.Password == form["password"])
                {
                    account = candidate;
                }
            }
            else if (form["grant_type"] == "refresh_token" && _refreshTokens.TryGetValue(form["refresh_token"] ?? "", out account))
            {
                _refreshTokens.Remove(form["refresh_token"]);
            }
            if (account == null)
            {
                WriteJson(response, 401, new { error = "invalid_grant" });
                return;
            }
            var accessToken = Guid.NewGuid().ToString("N");
            var refreshToken = Guid.NewGuid().ToString("N");
            _accessTokens.Add(accessToken, account);
            _refreshTokens.Add(refreshToken, account);
            // The expires_in value tells the client 36000 seconds, but this stub never expires a
            // token by time: an access token goes stale only when ExpireAccessTokens clears the
            // table. The scope is always the fixed "read write", whatever the request asked for.
            WriteJson(response, 200, new
            {
                access_token = accessToken,
                token_type = "Bearer",
                expires_in = 36000,
                refresh_token = refreshToken,
                scope = "read write"
            });
        }

        private bool Authorized(HttpListenerRequest request, out Account account)
        {
            account = null;
            var header = request.Headers["Authorization"] ?? "";
            return header.StartsWith("Bearer ") && _accessTokens.TryGetValue(header.Substring(7), out account);
        }

        private void WriteSelfie(HttpListenerResponse response, string code)
        {
            WriteJson(response, 200, new
            {
                code,
                url = $"{BaseAddress}/selfies/{code}/",
                file_url = $"{BaseAddress}/selfies/{code}/file/",
                upload_page_url = $"{BaseAddress}/upload/{code}/",
                upload_page_visited = _selfies[code].Visited
            });
        }

        private static void WriteJson(HttpListenerResponse response, int status, object value)
            => Write(response, status, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));

        private static void Write(HttpListenerResponse response, int status, string contentType, byte[] content)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
        }
    }
}
