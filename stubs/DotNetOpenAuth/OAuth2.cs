// Stand-in for DotNetOpenAuth's OAuth 2 client (not served by the registry): the password and refresh
// grants against a token endpoint, and a handler that sends the access token as a Bearer header.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;

namespace DotNetOpenAuth.Messaging
{
    public class ProtocolException : Exception
    {
        public ProtocolException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

namespace DotNetOpenAuth.OAuth2
{
    using DotNetOpenAuth.Messaging;

    public enum ProtocolVersion
    {
        V20
    }

    public class AuthorizationServerDescription
    {
        public Uri TokenEndpoint { get; set; }

        public ProtocolVersion ProtocolVersion { get; set; }
    }

    public interface IAuthorizationState
    {
        string AccessToken { get; set; }

        string RefreshToken { get; set; }
    }

    public class AuthorizationState : IAuthorizationState
    {
        /// <summary>
        /// The scopes are ignored and stored nowhere, while the real AuthorizationState keeps them
        /// in its Scope set.
        /// </summary>
        public AuthorizationState(IEnumerable<string> scopes = null)
        {
        }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }
    }

    public class WebServerClient
    {
        private readonly AuthorizationServerDescription _authorizationServer;
        private readonly string _clientIdentifier;
        private readonly string _clientSecret;

        public WebServerClient(AuthorizationServerDescription authorizationServer, string clientIdentifier, string clientSecret)
        {
            _authorizationServer = authorizationServer;
            _clientIdentifier = clientIdentifier;
            _clientSecret = clientSecret;
        }

        /// <summary>Password grant; a refusal or a transport error is a ProtocolException carrying the WebException.</summary>
        public IAuthorizationState ExchangeUserCredentialForToken(string userName, string password)
        {
            var state = new AuthorizationState();
            RequestToken(state, "grant_type=password&username=" + HttpUtility.UrlEncode(userName)
                                + "&password=" + HttpUtility.UrlEncode(password));
            return state;
        }

        /// <summary>Refresh grant: renews both tokens of the state; false when the server refuses the refresh token.</summary>
        public bool RefreshAuthorization(IAuthorizationState authorization)
        {
            try
            {
                RequestToken(authorization, "grant_type=refresh_token&refresh_token=" + HttpUtility.UrlEncode(authorization.RefreshToken));
                return true;
            }
            catch (ProtocolException ex) when ((ex.InnerException as WebException)?.Response != null)
            {
                return false;
            }
        }

        /// <summary>
        /// Always wraps a new HttpClientHandler, while the real CreateAuthorizingHandler accepts an
        /// optional inner handler to wrap.
        /// </summary>
        public DelegatingHandler CreateAuthorizingHandler(string accessToken)
        {
            return new BearerTokenHandler(accessToken);
        }

        private void RequestToken(IAuthorizationState state, string grant)
        {
            var body = Encoding.UTF8.GetBytes(grant + "&client_id=" + HttpUtility.UrlEncode(_clientIdentifier)
                                              + "&client_secret=" + HttpUtility.UrlEncode(_clientSecret));
            var request = (HttpWebRequest)WebRequest.Create(_authorizationServer.TokenEndpoint);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Accept = "application/json";
            try
            {
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var token = JObject.Parse(reader.ReadToEnd());
                    state.AccessToken = (string)token["access_token"];
                    // Only the two tokens are read, and any expires_in or scope in the reply is
                    // dropped, while the real client also records the expiry and the scopes on the
                    // state.
                    state.RefreshToken = (string)token["refresh_token"] ?? state.RefreshToken;
                }
            }
            catch (WebException ex)
            {
                throw new ProtocolException("Error occurred while sending a direct message or getting the response.", ex);
            }
        }

        private class BearerTokenHandler : DelegatingHandler
        {
            private readonly string _accessToken;

            public BearerTokenHandler(string accessToken) : base(new HttpClientHandler())
            {
                _accessToken = accessToken;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
