/*
 * Loads and saves Settings as JSON through the file system service, decoding on load and encoding
 * on save. Defaults come from the first webcam and microphone the camera plugin reports. Each save
 * compares the new settings with the previous save made by this instance and sends the names of
 * changed fields over IPC. The first save after creation reports all five fields, since there is
 * nothing to compare with.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ElraVio.Vcp.Services
{
    public class SettingsService : ISettingsService
    {
        private readonly IFileSystemService _fs;
        private readonly ILoggerService _logger;
        private readonly ICameraPluginService _cameraPluginService;
        private readonly IIpcService _ipcService;

        /// <summary>
        /// Each name must match a public field of Settings exactly, because Diff reads the fields
        /// by reflection and GetField returns null for an unknown name.
        /// </summary>
        private List<string> _comparableProperties = new List<string>()
        {
            "camera_name",
            "microphone_name",
            "background_file",
            "avatar_directory",
            "record_video" 
        };


        public SettingsService(IFileSystemService fsService, ILoggerService loggerService, ICameraPluginService cameraPluginService, IIpcService ipcService)
        { 
            _fs = fsService;
            _logger = loggerService;
            _cameraPluginService = cameraPluginService;
            _ipcService = ipcService;
        }
       
        public Settings GenerateDefault()
        {
            return new Settings()
            {
                camera_name = _cameraPluginService.GetDevices(DeviceType.WebCams).FirstOrDefault(),
                microphone_name = _cameraPluginService.GetDevices(DeviceType.Microphones).FirstOrDefault()
            };
        }

        public Settings LoadSettings()
        {
            var json = _fs.LoadSettingsFile();
            if (String.IsNullOrEmpty(json))
            {
                // A missing or empty file yields null rather than defaults, leaving the caller to
                // decide whether to use GenerateDefault.
                return null;
            }
            var settings = JsonConvert.DeserializeObject<Settings>(json);
            return settings.Decode();
        }

        /// <summary>
        /// The last saved settings, kept only in memory; LoadSettings does not update it.
        /// </summary>
        Settings lastSavedSettings = null;
        private List<string> Diff(Settings oldSettings, Settings newSettings)
        {
            var ch = new List<string>();
            if(oldSettings == null)
            {
                ch.AddRange(_comparableProperties);
            } else
            {
                foreach (var prop in _comparableProperties)
                {
                    var cur = newSettings.GetType().GetField(prop).GetValue(newSettings);
                    var old = oldSettings.GetType().GetField(prop).GetValue(oldSettings);
                    // Values are compared as strings, so two nulls count as equal and booleans
                    // compare as True or False.
                    if(cur?.ToString() != old?.ToString())
                    {
                        ch.Add(prop);
                    }
                }
            }          
            return ch;
        }


        public void SaveSettings(Settings settings)
        {
            var encodedJson = JsonConvert.SerializeObject(settings.Encode());
            _fs.SaveSettingsFile(encodedJson);
            // The diff uses the plain objects, not the encoded copy written to disk.
            var updatedProperties = Diff(lastSavedSettings, settings);
            if (updatedProperties.Count > 0)
            {
                // The returned task is not awaited, so SaveSettings can return before the pipe
                // message is sent.
                _ipcService.NotifySettingsUpdated(updatedProperties);
            }
            // Keeps the caller's own instance, so changes the caller later makes to that object
            // will not show up as differences on the next save.
            lastSavedSettings = settings;
        }
    }
}
