using ElraVio.Vcp.Services;
using ElraVio.Vcp.Utils;
using Xunit;
using UserSettings = ElraVio.Vcp.Properties.Settings;

namespace RemoteFace.Tests
{
    public class AppConfigServiceTests
    {
        [Fact]
        public void LoginAndTokensAreKeptEncodedInTheUserSettings()
        {
            var config = new AppConfigService(new LoggerService());
            config.Login = "user@example.com";
            config.AccessToken = "access-1";
            config.RefreshToken = "refresh-1";

            UserSettings.Default.Reload();
            Assert.Equal("user@example.com".Encode(), UserSettings.Default.Email);
            Assert.NotEqual("user@example.com", UserSettings.Default.Email);
            Assert.Equal("access-1".Encode(), UserSettings.Default.AccessToken);
            Assert.Equal("refresh-1".Encode(), UserSettings.Default.RefreshToken);

            var restarted = new AppConfigService(new LoggerService());
            Assert.Equal("user@example.com", restarted.Login);
            Assert.Equal("access-1", restarted.AccessToken);
            Assert.Equal("refresh-1", restarted.RefreshToken);
        }
    }
}
