/*
 * Signs in to a web service over OAuth 2 and makes authorized HTTP calls. A password sign-in
 * trades credentials for access and refresh tokens, stores them through the config service, and
 * builds an HttpClient whose handler adds the access token. A token sign-in reuses the stored
 * tokens and confirms the account through the subscription endpoint. A request answered with 401
 * triggers one token refresh and one retry. An hourly dispatcher timer repeats the subscription
 * check and signs out when the subscription is inactive.
 */
using ElraVio.Vcp.Events;
using ElraVio.Vcp.Services.Network;
using DotNetOpenAuth.OAuth2;
using Newtonsoft.Json;
using Prism.Events;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;


namespace ElraVio.Vcp.Services
{
    /// <summary>
    /// Outcome of a sign-in attempt. The public sign-in methods overwrite Kind to tell a password
    /// sign-in from a token sign-in.
    /// </summary>
    public class SignInResult
    {
        public String Login { get; set; }
        public String ErrorMessage;
        public SignInStatus Status { get; set; }
        public SignInKind Kind { get; set; } = SignInKind.UNKNOWN;
    }

    public class NetworkService : INetworkService
    {

        /// <summary>
        /// Set true by a successful password grant or an active subscription check, and set false
        /// only by SignOut.
        /// </summary>
        public bool IsLoggedIn { get; private set; }
        
        private string _login = "";
        public string Login { get => _login; }

        private Uri _baseServerUri;
        private AuthorizationServerDescription _authorizationServerDescription;
        private WebServerClient _client;
        
        private const string _clientId = @"YOUR_CLIENT_ID";
        private const string _clientSecret = @"YOUR_CLIENT_SECRET";      
        private const string _signUpLink = @"https://accounts.vcam-service.example/accounts/register/?next=/";
       
        /// <summary>
        /// Holds the tokens the OAuth client refreshes. It exists only when both tokens were loaded
        /// at construction or a password grant succeeded; without it ReAuthorize returns ERROR.
        /// </summary>
        private IAuthorizationState _authState;
        private string _accessToken;
        private string _refreshToken;
        private readonly IAnalyticsService _analyticsService;
        private ILoggerService _logger;
        private IEventAggregator _ea;
        private IAppConfigService _appConfigService;

        private Task _timerTask;

        private void StartTimer()
        {
            // DispatcherTimer ticks on the dispatcher of the thread that created it, so the
            // service must be constructed on a thread whose dispatcher runs, or the hourly check
            // never fires.
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(TimerTickHandler);            
            // The first check happens one hour after construction, not at start.
            dispatcherTimer.Interval = new TimeSpan(1, 0, 0);
            dispatcherTimer.Start();
        }

        private void TimerTickHandler(object sender, EventArgs e)
        {
            // A tick that arrives while an earlier check is still running is skipped rather than
            // queued.
            if(_timerTask == null || _timerTask.IsCompleted)
            {
                // The task is stored, not awaited, so an exception from the check stays in the
                // task instead of being raised on the dispatcher.
                _timerTask = HandleTimerEvent();
            }           

        }

        private async Task HandleTimerEvent()
        {
            var signInResult = await SignInAsync();
            _logger.Logger.Info("Subscription checked by timer. Result: {0}", signInResult.Status.ToString());
            // Only SUBSCRIPTION_INACTIVE signs out. Errors, lost connection or a failed refresh
            // leave the session unchanged.
            if (signInResult.Status == SignInStatus.SUBSCRIPTION_INACTIVE)
            {
                SignOut();
                _ea.GetEvent<SubscriptionInactiveEvent>().Publish();
            }
        }
        public NetworkService(ILoggerService loggerService, IAppConfigService appConfigService, IEventAggregator ea, IAnalyticsService analyticsService)
        {
            _analyticsService = analyticsService;
            _logger = loggerService;
            _ea = ea;
            _appConfigService = appConfigService;
            // Restores tokens persisted by an earlier run. _authState is rebuilt only when both
            // tokens are present.
            _accessToken = appConfigService.AccessToken;
            _refreshToken = appConfigService.RefreshToken;
            if(!string.IsNullOrEmpty(_accessToken) && !string.IsNullOrEmpty(_refreshToken))
            {
                _authState = new AuthorizationState(new[] { "read", "write" });
                _authState.AccessToken = _accessToken;                
                _authState.RefreshToken = _refreshToken;
                
            }


            _login = appConfigService.Login;
            _logger.Logger.Info("Creating NetworkService");
            // Field initializers run before this constructor body, so _baseAdress and _tokenPath
            // are already set here.
            _baseServerUri = new Uri(_baseAdress);

            _authorizationServerDescription = new AuthorizationServerDescription
            {
                TokenEndpoint = new Uri(_baseServerUri, _tokenPath),
                ProtocolVersion = ProtocolVersion.V20
            };

            _client = new WebServerClient(_authorizationServerDescription, _clientId, _clientSecret);

            StartTimer();
        }


        private string _baseAdress = Properties.Settings.Default.ServerAddress;
       

        private string _subscriptionEndpoint = "/subscription/";
        private string _tokenPath = "/o/token/";
        private string _qrPath = "/selfies/";
        private DispatcherTimer dispatcherTimer;
        private HttpClient _httpClient;



        public HttpClient GetNewHttpClient(bool shortTimeout = false)
        {
            var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromMilliseconds(86400000); //24 hours, should never get reached
            return httpClient;
        }
        
        /// <summary>
        /// Persists the login and both tokens, then rebuilds _httpClient. The rebuild must follow
        /// every token change, because the authorizing handler is created with the access token
        /// current at that moment.
        /// </summary>
        private void SaveCredentials()
        {
            _appConfigService.Login = _login;
            _appConfigService.RefreshToken = _refreshToken;
            _appConfigService.AccessToken = _accessToken;
            InitHttpClient();
        }


        /// <summary>
        /// Turns a request failure into NoInternetException when the inner WebException status is
        /// one of those listed. For any other status or inner exception it returns, and the caller
        /// rethrows the original exception.
        /// </summary>
        private void ThrowIfNoInternet(HttpRequestException ex)
        {
            if (ex.InnerException is WebException)
            {
                var webEx = ex.InnerException as WebException;
                switch (webEx.Status)
                {
                    case WebExceptionStatus.NameResolutionFailure:
                    case WebExceptionStatus.ConnectFailure:
                    case WebExceptionStatus.SendFailure:
                    case WebExceptionStatus.PipelineFailure:
                    case WebExceptionStatus.ProtocolError:
                    case WebExceptionStatus.ConnectionClosed:
                    case WebExceptionStatus.KeepAliveFailure:

                        _logger.Logger.Error("No internet");
                        throw new NoInternetException();
                }
            }
        }

        /// <summary>
        /// POSTs with no body to the QR path and deserializes the JSON reply. _httpClient must
        /// already exist, built by a sign-in or by CheckSubscription. Cancellation propagates, and
        /// request failures surface as NoInternetException or the original exception.
        /// </summary>
        public async Task<QrRequestData> GetQrCodeData(CancellationToken cancellationToken)
        {
            var url = new Uri(_baseServerUri, _qrPath);
            QrRequestData result = null;
            try
            {
                var response = await PostAsync(url, cancellationToken);
                var content = await response.Content.ReadAsStringAsync();
                _logger.Logger.Info("QR response data: {0}", content);
                result = JsonConvert.DeserializeObject<QrRequestData>(content);
                
            }
            catch(OperationCanceledException ex)
            {
                throw ex;
            }
            catch (HttpRequestException ex)
            {
                ThrowIfNoInternet(ex);
                throw ex;
            }

            return result;
        }


        /// <summary>
        /// Waits five seconds before each GET, so even an immediate answer takes one delay. It
        /// keeps polling while responses succeed and upload_page_visited is false. It returns true
        /// once the flag is set, and false on the first non-success status.
        /// </summary>
        public async Task<bool> PollSelfieDetails(string detaisUrl, CancellationToken cancellationToken, Action statusChanged = null)
        {
            HttpResponseMessage response;
            QrRequestData data;
            do
            {
                _logger.Logger.Info("Polling selfie data {0}", detaisUrl);
                await Task.Delay(5000, cancellationToken);
                string content;
                try
                {
                    response = await GetAsync(detaisUrl, cancellationToken);
                }
                catch (HttpRequestException ex)
                {
                    ThrowIfNoInternet(ex);
                    throw ex;
                }

                content = await response.Content.ReadAsStringAsync();
                _logger.Logger.Info("Data in response: {0}", content);
                data = JsonConvert.DeserializeObject<QrRequestData>(content);
            }
            while (response.IsSuccessStatusCode && !data.upload_page_visited);
            if (response.IsSuccessStatusCode)
            {
                return true;
            }
            else
            {
                _logger.Logger.Error("Polling selfie details error : {0}", response.StatusCode);
                return false;
            }
        }
        /// <summary>
        /// Polls until the server stops answering 204 No Content, then downloads with a second GET.
        /// With times 3, counter starts at 3 and the loop ends after the third 204. With times 0 or
        /// less, counter stays -1 and never reaches 0, so polling runs until another status arrives
        /// or the token is cancelled.
        /// </summary>
        public async Task<byte[]> PollFileUrl(string fileUrl, CancellationToken cancellationToken, Action statusChanged = null, int times = 0, int delay = 5000)
        {
            int counter = -1;
            if (times > 0)
            {
                counter = times;
            }
            HttpResponseMessage response;
            do
            {
                _logger.Logger.Info("Polling file {0}", fileUrl);
                await Task.Delay(delay, cancellationToken);
                response = await GetAsync(fileUrl, cancellationToken);

                if (times > 0)
                {
                    counter--;
                }

            }
            while (response.StatusCode == HttpStatusCode.NoContent && counter!=0);
            // An exhausted count that ends on 204 also passes this check, since 204 is a 2xx
            // status, and leads to the download.
            if (response.IsSuccessStatusCode)
            {
                statusChanged?.Invoke();
                _logger.Logger.Info("Polling file {0}: Success", fileUrl);
                var responseGetFile = await GetAsync(fileUrl, cancellationToken);
                byte[] data = await responseGetFile.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                _logger.Logger.Info("Image downloaded {0}:", fileUrl);
                return data;
            } else
            {
                _logger.Logger.Error("Polling qr error : {0}", response.StatusCode);
                return null;
            }
        }

        private async Task<SignInResult> ReAuthorizeAsync()
        {
            return await Task.Run(() => ReAuthorize());
        }


        /// <summary>
        /// Sends the request built by req. On 401 it refreshes the tokens once and calls req again,
        /// so req must create a fresh request each time. The retry's response is returned whatever
        /// its status, and a failed refresh throws a plain Exception.
        /// </summary>
        private async Task<HttpResponseMessage> ExecuteRequestWithReauthorization(Func<Task<HttpResponseMessage>> req)
        {
            var response = await req();
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {                            
                var reauthResult = await ReAuthorizeAsync();
                if (reauthResult.Status == SignInStatus.OK)
                {
                    return await req();
                }
                else
                {                    
                    throw new Exception("Cannot authorize");                    
                }
            }
            else
            {
                return response;
            }
        }

        private async Task<HttpResponseMessage> PostAsync(Uri qrUri, CancellationToken cancellationToken)
        {
            // The field is read inside the lambda, so a retry after a refresh goes through the
            // client that SaveCredentials rebuilt with the new token.
            return await ExecuteRequestWithReauthorization(async () => await _httpClient.PostAsync(qrUri, null, cancellationToken));
        }

        private async Task<HttpResponseMessage> GetAsync(string fileUrl, CancellationToken cancellationToken)
        {
            return await ExecuteRequestWithReauthorization(async () => await _httpClient.GetAsync(fileUrl, cancellationToken));
        }

        /// <summary>
        /// Performs the OAuth password grant synchronously, lowercasing the user name for the
        /// request and for the stored login. Failures come back as statuses instead of exceptions:
        /// a DNS failure gives NO_CONNECTION, a 401 reply gives INCORRECT, and anything else gives
        /// ERROR.
        /// </summary>
        public SignInStatus SignInWithPwd(string userName, string pwd)
        {
            try
            {
                _authState = _client.ExchangeUserCredentialForToken(userName.ToLower(), pwd);
                _accessToken = _authState.AccessToken;
                _refreshToken = _authState.RefreshToken;
                _login = userName.ToLower();
                SaveCredentials();
                return SignInStatus.OK;
            }
            catch (DotNetOpenAuth.Messaging.ProtocolException ex)
            {
                _logger.Logger.Error(ex, "Sign In error");
                if (ex.InnerException is WebException)
                {
                    if ((ex.InnerException as WebException).Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        _logger.Logger.Info("Status detected: NO_CONNECTION");
                        return SignInStatus.NO_CONNECTION;
                    }
                    var webResp = ((ex.InnerException as WebException).Response as HttpWebResponse);
                    if (webResp != null && webResp.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        _logger.Logger.Info("Status detected: INCORRECT");
                        return SignInStatus.INCORRECT;
                    }
                }
                return SignInStatus.ERROR;
            }
            catch (Exception ex)
            {
                _logger.Logger.Error(ex, "Sign In error");
                return SignInStatus.ERROR;
            }
        }

        /// <summary>
        /// Clears both tokens in memory and in the stored config, then publishes SignedOutEvent.
        /// The login, _authState and the current HTTP client are left as they are.
        /// </summary>
        public void SignOut()
        {
            _logger.Logger.Info("Sign Out");
            IsLoggedIn = false;
            _accessToken = "";
            _refreshToken = "";
            _appConfigService.AccessToken = _accessToken;
            _appConfigService.RefreshToken = _refreshToken;
            _ea.GetEvent<SignedOutEvent>().Publish();
        }


        public class SubscriptionStatus
        {
            public String status;
        }

        /// <summary>
        /// Runs the password grant on the thread pool. On success it checks the subscription with
        /// the new tokens and returns that result, with Kind reset to WITH_PASSWORD. On failure the
        /// result carries the grant status and the login exactly as typed.
        /// </summary>
        public async Task<SignInResult> SignInWithPwdAsync(String userName, String pwd)
        {
            _logger.Logger.Info("Signing in as {0}", userName);
            var result = new SignInResult
            {
                Login = userName,
                Kind = SignInKind.WITH_PASSWORD
            };
            var loginResult = await Task.Run(() =>
            {
                return SignInWithPwd(userName, pwd);
            });
            result.Status = loginResult;
            if (loginResult == SignInStatus.OK)
            {
                _logger.Logger.Info("Signing in as {0}: success", userName);
                // IsLoggedIn is set before the subscription check and stays true even if that
                // check reports an inactive subscription or an error.
                IsLoggedIn = true;
                result = await SignInAsync();
                result.Kind = SignInKind.WITH_PASSWORD;
            }
            return result;
        }


        /// <summary>
        /// Relative request URIs resolve against the server address, and every call asks for JSON.
        /// </summary>
        private void InitHttpClient()
        {
            var authorizingHandler = _client.CreateAuthorizingHandler(_accessToken);
            _httpClient = new HttpClient(authorizingHandler);
            _httpClient.BaseAddress = new Uri(_baseAdress);
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// Maps the subscription reply to a SignInResult. A 2xx with status active gives OK, and
        /// any other 2xx gives SUBSCRIPTION_INACTIVE. A 402 with status inactive gives
        /// SUBSCRIPTION_INACTIVE, and a 401 gives UNAUTHORIZED for the caller to refresh.
        /// Everything else gives ERROR. A DNS failure returns NO_CONNECTION, while other request
        /// failures are rethrown.
        /// </summary>
        private async Task<SignInResult> CheckSubscription()
        {

            _logger.Logger.Info("Checking subscription status");
            HttpResponseMessage responseMessage;
            String content;
            SubscriptionStatus jsonResponse;
            try
            {
                var url = new Uri(new Uri(_baseAdress), _subscriptionEndpoint);

                _logger.Logger.Info("Sending request {0}", _subscriptionEndpoint);

                // Builds the client lazily for tokens restored at startup, since otherwise only
                // sign-ins and refreshes build it.
                if (_httpClient == null)
                {
                    InitHttpClient();
                }
                // Calls _httpClient directly instead of the retrying wrapper, so a 401 reaches
                // SignInAsync as UNAUTHORIZED.
                responseMessage = await _httpClient.GetAsync(url);
            }
            catch (HttpRequestException ex)
            {
                if (ex.InnerException is WebException && (ex.InnerException as WebException).Status == WebExceptionStatus.NameResolutionFailure)
                {
                    return new SignInResult
                    {
                        Login = _login,
                        Status = SignInStatus.NO_CONNECTION
                    };
                }
                else
                {
                    throw ex;
                }                                
            }

            content = await responseMessage.Content.ReadAsStringAsync();
            _logger.Logger.Info("Data in response: {0}", content);
            _logger.Logger.Info("Response received, status code: {0}", responseMessage.StatusCode.ToString());
            // The body is parsed before the status is checked because the 402 branch also reads
            // the status field.
            jsonResponse = JsonConvert.DeserializeObject<SubscriptionStatus>(content);
            

            if (responseMessage.IsSuccessStatusCode)
            {

                if (jsonResponse.status == "active")
                {
                    IsLoggedIn = true;
                    _logger.Logger.Info("Subscription is active");
                    await _analyticsService.TrackEventAsync("User", "Subscription: Active", "");                    
                    return new SignInResult
                    {
                        Login = _login,
                        Status = SignInStatus.OK
                    };

                }
                else
                {
                    _logger.Logger.Info("Subscription Is Inactive");
                    return new SignInResult
                    {
                        Login = _login,
                        Status = SignInStatus.SUBSCRIPTION_INACTIVE
                    };
                }
            }
            else
            {
                if (responseMessage.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    if (jsonResponse.status == "inactive")
                    {
                        _logger.Logger.Info("Subscription is inactive");
                        await _analyticsService.TrackEventAsync("User", "Subscription: inactive", "");
                        return new SignInResult
                        {
                            Login = _login,
                            Status = SignInStatus.SUBSCRIPTION_INACTIVE
                        };
                    } else
                    {
                        return HandleHttpError(responseMessage);
                    }                  
                } else if(responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    _logger.Logger.Info("Needs reauthorization");
                    return new SignInResult
                    {
                        Login = _login,
                        Status = SignInStatus.UNAUTHORIZED
                    };
                } else
                {
                    _logger.Logger.Error("Error occured!");
                    return HandleHttpError(responseMessage);
                }
                
            }            
        }


        /// <summary>
        /// Token sign-in. Without a stored login and both tokens it returns ERROR at once, with no
        /// network call. Otherwise it checks the subscription; on UNAUTHORIZED it refreshes once
        /// and checks again, and a failed refresh returns that refresh's ERROR result. Kind is set
        /// to WITH_TOKEN here, which SignInWithPwdAsync then overwrites.
        /// </summary>
        public async Task<SignInResult> SignInAsync()
        {
            _logger.Logger.Info("Signing in for login {0}", _login);
            if (string.IsNullOrEmpty(_login) || string.IsNullOrEmpty(_refreshToken) || string.IsNullOrEmpty(_accessToken))
            {
                return new SignInResult
                {
                    Login = "",
                    Status = SignInStatus.ERROR,
                    Kind = SignInKind.WITH_TOKEN
                };
            }

            var checkResult = await CheckSubscription();
            if (checkResult.Status == SignInStatus.UNAUTHORIZED)
            {
                checkResult = await Task.Run(() => ReAuthorize());
                if (checkResult.Status == SignInStatus.OK)
                {
                    _logger.Logger.Info("Checking subscription after authorization refresh");
                    checkResult = await CheckSubscription();
                }
            }
            checkResult.Kind = SignInKind.WITH_TOKEN;
            return checkResult;            
        }

 

        /// <summary>
        /// Refreshes synchronously with the stored refresh token. On success the new tokens are
        /// saved and the HTTP client is rebuilt. If RefreshAuthorization returns false, ERROR is
        /// returned and the stored tokens stay as they were.
        /// </summary>
        private SignInResult ReAuthorize()
        {
            if(_authState == null)
            {
                _logger.Logger.Error("Refresh token is empty!");
                return new SignInResult() { Status = SignInStatus.ERROR };
            }
            if(!_client.RefreshAuthorization(_authState))                
            {
                _logger.Logger.Error("Unable to refresh authorization");
                return new SignInResult
                {
                    Status = SignInStatus.ERROR,
                    ErrorMessage = "Authorization error"
                };
            }
            _refreshToken = _authState.RefreshToken;
            _accessToken = _authState.AccessToken;
            SaveCredentials();
            _logger.Logger.Info("Succesfully refreshed authorization");
            return new SignInResult { Status = SignInStatus.OK };
        }

        /// <summary>
        /// Logs the status code and returns a generic ERROR result without the login.
        /// </summary>
        private SignInResult HandleHttpError(HttpResponseMessage responseMessage)
        {

            _logger.Logger.Error("Http error : {0}", responseMessage.StatusCode.ToString());
     
            return new SignInResult() { Status = SignInStatus.ERROR};
        }

        /// <summary>
        /// The analytics call is started but not awaited before the sign-up link is passed to
        /// Process.Start.
        /// </summary>
        public void SignUp()
        {
            _analyticsService.TrackEventAsync("User", "Sing Up", "");
            System.Diagnostics.Process.Start(_signUpLink);                       
        }

        /// <summary>
        /// The email is escaped with EscapeDataString, so 'x+y' becomes 'x%2By'. A null or empty
        /// email gives the reset page with no query.
        /// </summary>
        private string FormatForgotPwdLink(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return @"https://accounts.vcam-service.example/accounts/password/reset/";
            }
            return string.Format(@"https://accounts.vcam-service.example/accounts/password/reset/?email={0}", Uri.EscapeDataString(email));
        }


        public void ForgotPwd(string email)
        {
            _analyticsService.TrackEventAsync("User", "Forgot Password", "");
            System.Diagnostics.Process.Start(FormatForgotPwdLink(email));           
        }
    }
}
