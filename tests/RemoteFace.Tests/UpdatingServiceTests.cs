using System;
using System.IO;
using System.Threading.Tasks;
using ElraVio.Vcp;
using ElraVio.Vcp.Services;
using Prism.Events;
using Xunit;
using UserSettings = ElraVio.Vcp.Properties.Settings;

namespace RemoteFace.Tests
{
    public class UpdatingServiceTests : IClassFixture<VcamServerFixture>
    {
        private readonly VcamServerFixture _fixture;
        // made first: where no settings are saved yet, its upgrade reloads them
        private readonly AppConfigService _config = new AppConfigService(new LoggerService());

        public UpdatingServiceTests(VcamServerFixture fixture)
        {
            _fixture = fixture;
            UserSettings.Default["UpdateServerAddress"] = fixture.Server.BaseAddress + "/remote-face-win/";
        }

        [Fact]
        public async Task OnlyANewerVersionOnTheReleasesServerIsAnUpdate()
        {
            var ea = new EventAggregator();
            var analytics = new AnalyticsService(_config, ea);
            var current = new Version(_config.AppVersion);
            var versionFile = Path.Combine(_fixture.Releases, "app.version");
            File.WriteAllText(versionFile, new Version(current.Major, current.Minor, current.Build + 1, 0) + "\r\n");
            // as the program builds it; the check does not use the file system service
            var updating = new UpdatingService(_config, analytics, null, new LoggerService(),
                new NetworkService(new LoggerService(), _config, ea, analytics), ea);

            Assert.Equal(UpdatingStateEnum.UpdateAvailable, (await updating.CheckForUpdatesAsync()).State);

            File.WriteAllText(versionFile, current + "\r\n");
            Assert.Equal(UpdatingStateEnum.NoUpdates, (await updating.CheckForUpdatesAsync()).State);
        }
    }
}
