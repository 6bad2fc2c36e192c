using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ElraVio.Vcp;
using ElraVio.Vcp.Services;
using ElraVio.Vcp.Utils;
using GoogleAnalyticsTracker.Core.TrackerParameters;
using GoogleAnalyticsTracker.Simple;
using Prism.Events;
using Xunit;

namespace RemoteFace.Tests
{
    public class PipeTests
    {
        [Fact]
        public async Task IpcServiceTellsTheCameraPluginWhichSettingsChanged()
        {
            var ipc = new IpcService(new LoggerService(), new EventAggregator());
            try
            {
                using (var plugin = new NamedPipeServerStream("remoteFacePipe", PipeDirection.In))
                {
                    var notified = ipc.NotifySettingsUpdated(new List<string> { "camera_name", "background_file" });
                    Assert.True(plugin.WaitForConnectionAsync().Wait(10000));
                    Assert.Equal("settings_updated;camera_name;background_file", new StreamReader(plugin).ReadLine());
                    await notified;
                }

                // the camera plugin is not running: the notification gives up without an error
                await ipc.NotifySettingsUpdated(new List<string> { "camera_name" });
            }
            finally
            {
                ipc.IsRunning = false;
            }
        }

        [Fact]
        public void CameraPluginsAnalyticsLinesReachTheTracker()
        {
            var ea = new EventAggregator();
            var analytics = new AnalyticsService(new AppConfigService(new LoggerService()), ea);
            var tracker = (SimpleTracker)typeof(AnalyticsService)
                .GetField("tracker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(analytics);
            using (var plugin = new NamedPipeServerStream("remoteFacePipeAnalytics", PipeDirection.Out))
            {
                var ipc = new IpcService(new LoggerService(), ea);
                try
                {
                    Assert.True(plugin.WaitForConnectionAsync().Wait(10000));
                    var writer = new StreamWriter(plugin) { AutoFlush = true };
                    writer.WriteLine("log;not for analytics");
                    writer.WriteLine("analytics_handler;camera_stoped;crash");

                    Assert.True(SpinWait.SpinUntil(() => tracker.Hits.Count > 0, 10000));
                    var hit = Assert.IsType<EventTracking>(Assert.Single(tracker.Hits));
                    Assert.Equal("Camera", hit.Category);
                    Assert.Equal("Stopped", hit.Action);
                    Assert.Equal("crash", hit.Label);
                }
                finally
                {
                    ipc.IsRunning = false;
                }
            }
        }

        [Fact]
        public void SecondStartReachesTheFirstInstance()
        {
            var received = new TaskCompletionSource<string>();
            var firstInstance = new PipeEventsListener(KnownStrings.SingleInstancePipeName, message => received.TrySetResult(message));
            try
            {
                PipeEventsSender.SendEvent(KnownStrings.SingleInstanceStarted, KnownStrings.SingleInstancePipeName);

                Assert.True(received.Task.Wait(10000));
                Assert.Equal(KnownStrings.SingleInstanceStarted, received.Task.Result.Trim());
            }
            finally
            {
                firstInstance.Stop();
            }
        }
    }
}
