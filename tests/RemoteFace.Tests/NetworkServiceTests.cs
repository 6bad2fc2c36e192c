using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElraVio.Vcp.Events;
using ElraVio.Vcp.Services;
using Prism.Events;
using VcamService;
using Xunit;
using UserSettings = ElraVio.Vcp.Properties.Settings;

namespace RemoteFace.Tests
{
    public sealed class VcamServerFixture : IDisposable
    {
        public const string Password = "secret";
        public const string ActiveLogin = "active@example.com";
        public const string InactiveLogin = "inactive@example.com";
        public const string AccentedLogin = "rené@example.com";

        public VcamServerFixture()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var portNumber = ((IPEndPoint)port.LocalEndpoint).Port;
            port.Stop();
            Releases = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Server = new VcamServer(portNumber, Releases, new Dictionary<string, string>
            {
                { ActiveLogin, Password },
                { InactiveLogin, Password },
                { AccentedLogin, Password }
            });
            Server.Start();
            Server.Activate(ActiveLogin);
            Server.Activate(AccentedLogin);
        }

        public VcamServer Server { get; }

        public string Releases { get; }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Releases, true);
        }
    }

    public class NetworkServiceTests : IClassFixture<VcamServerFixture>
    {
        private readonly VcamServer _server;
        private readonly EventAggregator _ea = new EventAggregator();
        private readonly AppConfigService _config = new AppConfigService(new LoggerService());

        public NetworkServiceTests(VcamServerFixture fixture)
        {
            _server = fixture.Server;
            UserSettings.Default["ServerAddress"] = _server.BaseAddress;
        }

        // as the program builds it
        private NetworkService NewNetworkService()
            => new NetworkService(new LoggerService(), _config, _ea, new AnalyticsService(_config, _ea));

        [Theory]
        [InlineData("Active@Example.com", VcamServerFixture.ActiveLogin)]
        [InlineData("René@Example.com", VcamServerFixture.AccentedLogin)]
        public async Task PasswordSignInOfAnActiveAccountStoresItsLoginAndTokens(string typed, string login)
        {
            var network = NewNetworkService();

            var result = await network.SignInWithPwdAsync(typed, VcamServerFixture.Password);

            Assert.Equal(SignInStatus.OK, result.Status);
            Assert.Equal(SignInKind.WITH_PASSWORD, result.Kind);
            Assert.True(network.IsLoggedIn);
            Assert.Equal(login, _config.Login);
            // stored under the user's own data protection, not a key that ships in the program
            var stored = Convert.FromBase64String(UserSettings.Default.Email);
            Assert.Equal(login, Encoding.UTF8.GetString(ProtectedData.Unprotect(stored, null, DataProtectionScope.CurrentUser)));
            Assert.False(string.IsNullOrEmpty(_config.AccessToken));
            Assert.False(string.IsNullOrEmpty(_config.RefreshToken));
        }

        [Fact]
        public async Task WrongPasswordIsIncorrect()
        {
            var result = await NewNetworkService().SignInWithPwdAsync(VcamServerFixture.ActiveLogin, "wrong");

            Assert.Equal(SignInStatus.INCORRECT, result.Status);
        }

        [Fact]
        public async Task AccountLeftInactiveCannotSignIn()
        {
            var result = await NewNetworkService().SignInWithPwdAsync(VcamServerFixture.InactiveLogin, VcamServerFixture.Password);

            Assert.Equal(SignInStatus.SUBSCRIPTION_INACTIVE, result.Status);
        }

        [Fact]
        public async Task SignInWithStoredTokensRefreshesAStaleAccessToken()
        {
            await NewNetworkService().SignInWithPwdAsync(VcamServerFixture.ActiveLogin, VcamServerFixture.Password);
            var staleToken = _config.AccessToken;
            _server.ExpireAccessTokens();

            var result = await NewNetworkService().SignInAsync();

            Assert.Equal(SignInStatus.OK, result.Status);
            Assert.Equal(SignInKind.WITH_TOKEN, result.Kind);
            Assert.NotEqual(staleToken, _config.AccessToken);

            // a refresh token that the server refuses ends the sign-in in an error, not an exception
            _config.RefreshToken = "revoked";
            _server.ExpireAccessTokens();
            result = await NewNetworkService().SignInAsync();
            Assert.Equal(SignInStatus.ERROR, result.Status);
        }

        [Fact]
        public async Task SignOutClearsTheStoredTokens()
        {
            var network = NewNetworkService();
            await network.SignInWithPwdAsync(VcamServerFixture.ActiveLogin, VcamServerFixture.Password);
            var signedOut = false;
            _ea.GetEvent<SignedOutEvent>().Subscribe(() => signedOut = true);

            network.SignOut();

            Assert.True(signedOut);
            Assert.False(network.IsLoggedIn);
            Assert.Equal("", _config.AccessToken);
            Assert.Equal("", _config.RefreshToken);
            var next = await NewNetworkService().SignInAsync();
            Assert.Equal(SignInStatus.ERROR, next.Status);
        }

        [Fact]
        public async Task PhotoTakenWithTheSmartphoneComesBackThroughTheQrCodeData()
        {
            var network = NewNetworkService();
            await network.SignInWithPwdAsync(VcamServerFixture.ActiveLogin, VcamServerFixture.Password);
            var qr = await network.GetQrCodeData(CancellationToken.None);
            var phone = new HttpClient();
            var photo = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();

            var visited = network.PollSelfieDetails(qr.url, CancellationToken.None);
            (await phone.GetAsync(qr.upload_page_url)).EnsureSuccessStatusCode();
            Assert.True(await visited);

            var statusChanged = false;
            var file = network.PollFileUrl(qr.file_url, CancellationToken.None, () => statusChanged = true, 0, 10);
            await Task.Delay(100);
            (await phone.PostAsync(qr.upload_page_url, new ByteArrayContent(photo))).EnsureSuccessStatusCode();
            Assert.Equal(photo, await file);
            Assert.True(statusChanged);
        }

        [Fact]
        public async Task ServerThatCannotBeFoundGivesNoConnection()
        {
            UserSettings.Default["ServerAddress"] = "http://vcam-service.invalid";

            var result = await NewNetworkService().SignInWithPwdAsync(VcamServerFixture.ActiveLogin, VcamServerFixture.Password);

            Assert.Equal(SignInStatus.NO_CONNECTION, result.Status);
        }
    }
}
