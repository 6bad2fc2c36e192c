using System;
using System.Text;
using ElraVio.Vcp.Services;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemoteFace.Tests
{
    public class CameraSettingsTests
    {
        [Fact]
        public void SettingsFileKeepsDeviceNamesEncodedAndAnEmptyNameMeansDisabled()
        {
            var settings = new Settings
            {
                camera_name = "Stand-in Webcam",
                microphone_name = Settings.DisabledDeviceName,
                background_file = "beach.jpg",
                avatar_directory = "avatars/1",
                record_video = true
            };

            var encoded = settings.Encode();
            Assert.Equal(Convert.ToBase64String(Encoding.Unicode.GetBytes("Stand-in Webcam")), encoded.camera_name);
            Assert.Equal("", encoded.microphone_name);

            // as SettingsService writes and reads the settings file
            var decoded = JsonConvert.DeserializeObject<Settings>(JsonConvert.SerializeObject(encoded)).Decode();
            Assert.Equal("Stand-in Webcam", decoded.camera_name);
            Assert.Equal("Disabled", decoded.microphone_name);
            Assert.Equal("beach.jpg", decoded.background_file);
            Assert.Equal("avatars/1", decoded.avatar_directory);
            Assert.True(decoded.record_video);
        }
    }
}
