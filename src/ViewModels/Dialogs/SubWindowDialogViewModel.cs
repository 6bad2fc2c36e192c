/*
 * Lets the user pick the camera and microphone for the avatar, and turn each one off, in a dialog
 * built on the shared device selector base. Each device list seems to hold the disabled entry at
 * index 0, so the checkboxes map to "index 0" versus "a real device index". Every change to a
 * selected index is written back to the settings service and re-syncs its checkbox through the
 * PropertyChanged handler. Toggling a checkbox in turn changes the index and remembers the last
 * real device for when it is checked again.
 */
using System;
using System.Windows.Media;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using ElraVio.Vcp.Services;

namespace ElraVio.Vcp.ViewModels.Dialogs
{
    /// <summary>
    /// Dialog view model window used for audio/video sources selection.
    /// </summary>
    /// <seealso cref="AbstractDeviceSelectorViewModel" />
    /// <seealso cref="Prism.Services.Dialogs.IDialogAware" />
    public class SubWindowDialogViewModel : AbstractDeviceSelectorViewModel, IDialogAware
    {
        private readonly ICameraPluginService _cameraPluginService;
        private readonly IBackgroundService _backgroundService;
        private readonly ISettingsService _settingsService;
        private bool _isMicrophoneChecked;
        private bool _isVideoChecked;
        /// <summary>
        /// Last real device index chosen before the checkbox was cleared, and 0 means none has been
        /// remembered yet.
        /// </summary>
        private int _lastVideoIdx;
        private int _lastMicrophoneIdx;

        public string Title
        {
            get { return String.Empty; }
        }

        public event Action<IDialogResult> RequestClose;

        public SubWindowDialogViewModel(
            IBackgroundService backgroundService,
            ICameraPluginService cameraPluginService,
            ISettingsService settingsService,
            IEventAggregator ea)
            :base(cameraPluginService, ea)
        {
            _cameraPluginService = cameraPluginService;
            _backgroundService = backgroundService;
            _settingsService = settingsService;

            // The preview image is taken once, at construction.
            AvatarPreview = _backgroundService.Preview;

            // Load saved camera and microphone devices
            var settings = _settingsService.LoadSettings();

            // Selections are restored from saved settings before the change handler is attached.
            // Index notifications raised while restoring therefore do not reach the handler and
            // are not saved back.
            ResetDevices(settings);

            //Subscribe on the changes of the microphone and video sources
            PropertyChanged += SubWindowDialogViewModel_PropertyChanged;

            //Change checkbox values according sources
            _isVideoChecked = !DeviceNameToIsChecked(Cameras[SelectedCamIndex]);
            // A checkbox is checked when the selected entry is not the disabled device name. This
            // indexes the lists directly, so both selected indexes must be valid at this point.
            _isMicrophoneChecked = !DeviceNameToIsChecked(Microphones[SelectedMicIndex]);

            RaisePropertyChanged(nameof(IsVideoChecked));
            RaisePropertyChanged(nameof(IsMicrophoneChecked));
        }

        /// <summary>
        /// Returns true for the disabled entry, and callers negate it to get the checked state.
        /// </summary>
        private bool DeviceNameToIsChecked(string deviceName)
        {
           return deviceName == Settings.DisabledDeviceName;
        }

        public bool IsVideoChecked
        {
            get => _isVideoChecked;
            set
            {
                // no camera but the disabled entry: nothing to turn on
                if (value == _isVideoChecked || (value && Cameras.Count < 2)) return;
                // Example: with Cameras = [disabled, camA, camB] and camB selected, clearing
                // stores 2 and selects 0. Checking again restores 2, and with nothing stored it
                // selects 1.
                if (value == true)
                {
                    SelectedCamIndex = _lastVideoIdx == default(int) ? 1 : _lastVideoIdx;
                }
                else
                {
                    _lastVideoIdx = SelectedCamIndex;
                    SelectedCamIndex = default(int);
                }
                // Setting SelectedCamIndex above may already have updated this field through the
                // change handler. This line makes the final value match the request.
                _isVideoChecked = value;
                RaisePropertyChanged(nameof(IsVideoChecked));
            }
        }

        public bool IsMicrophoneChecked
        {
            get => _isMicrophoneChecked;
            set
            {
                // no microphone but the disabled entry: nothing to turn on
                if (value == _isMicrophoneChecked || (value && Microphones.Count < 2)) return;
                if (value == true)
                {
                    // Same rule as for video: restore the remembered index, or fall back to 1, the
                    // first entry after the disabled one.
                    SelectedMicIndex = _lastMicrophoneIdx == default(int) ? 1 : _lastMicrophoneIdx;
                }
                else
                {
                    _lastMicrophoneIdx = SelectedMicIndex;
                    SelectedMicIndex = default(int);
                }
                _isMicrophoneChecked = value;
                RaisePropertyChanged(nameof(IsMicrophoneChecked));
            }
        }

        private void SubWindowDialogViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectedMicIndex) || e.PropertyName == nameof(SelectedCamIndex))
            {
                // Settings are reloaded on each change so other saved values are kept. A fresh
                // Settings object is used when nothing has been stored yet, then FillSettings
                // writes the current selection into it.
                var settings = _settingsService.LoadSettings();
                if (settings == null)
                {
                    settings = new Settings();
                }

                FillSettings(settings);

                _settingsService.SaveSettings(settings);

                // The index may be negative, so the list is read only for values of 0 or more,
                // which leaves the checkbox unchanged otherwise.
                if (e.PropertyName == nameof(SelectedCamIndex) && SelectedCamIndex >= 0)
                {
                    _isVideoChecked = !DeviceNameToIsChecked(Cameras[SelectedCamIndex]);
                    RaisePropertyChanged(nameof(IsVideoChecked));
                }

                if (e.PropertyName == nameof(SelectedMicIndex) && SelectedMicIndex >= 0)
                {
                    _isMicrophoneChecked = !DeviceNameToIsChecked(Microphones[SelectedMicIndex]);
                    RaisePropertyChanged(nameof(IsMicrophoneChecked));
                }
            }
        }

        private ImageSource _image;
        public ImageSource AvatarPreview
        {
            get => _image;
            set
            {
                _image = value;
                RaisePropertyChanged(nameof(AvatarPreview));
            }
        }

        public bool CanCloseDialog() { return true; }
        public void OnDialogClosed() { }
        public void OnDialogOpened(IDialogParameters parameters) { }
    }
}
