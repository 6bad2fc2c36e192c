/*
 * Drives an animation screen that streams an avatar through a camera plugin with the chosen camera
 * and microphone, and saves the device and recording choices. OnNavigatedTo takes the avatar uuid
 * and an optional preview path from the navigation parameters. It then loads the saved settings
 * into the device selectors, and only after that starts listening for property changes. From then
 * on, edits to the camera, microphone or record flag are written back through SaveSettings until
 * OnNavigatedFrom detaches the listener. RunCam and StopCam toggle a static started flag that both
 * command guards read, and the native streaming-finished callback clears it.
 */
using ElraVio.Vcp.Config;
using ElraVio.Vcp.Services;
using GoogleAnalyticsTracker.Simple;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using NotifyIcon = System.Windows.Forms.NotifyIcon;

namespace ElraVio.Vcp.ViewModels
{
    public class PluginManagementViewModel : AbstractDeviceSelectorViewModel, INavigationAware, INamed
    {
        private readonly ICameraPluginService _cameraPluginService;
        private readonly IFileSystemService _fsService;
        private readonly ISettingsService _settingsService;
        private readonly IRegionManager _regionManager;
        private readonly IAppConfigService _appconfigService;
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Property names whose change events make PluginManagementViewModel_PropertyChanged save
        /// settings; changes to any other property are ignored.
        /// </summary>
        private readonly List<string> NamesOfSettingsProperties;

        public DelegateCommand BackCommand { get; private set; }

        private ImageSource _image;

        /// <summary>
        /// Holding the delegate in a field keeps it reachable for as long as this view model lives,
        /// while native streaming code may still call it.
        /// </summary>
        NativeMethods.StreamingFinishedCallback callback = new NativeMethods.StreamingFinishedCallback(ErrorCb);


        public PluginManagementViewModel(ICameraPluginService cameraPluginService, IFileSystemService fsService, ISettingsService settingsService, IRegionManager regionManager, IAppConfigService appConfigService, IAnalyticsService analyticsService, IEventAggregator ea) : base(cameraPluginService, ea)
        {

            _cameraPluginService = cameraPluginService;
            _fsService = fsService;
            _settingsService = settingsService;
            _regionManager = regionManager;
            _appconfigService = appConfigService;
            _analyticsService = analyticsService;

            // Each guard reads camStarted, so at most one of Run and Stop is enabled;
            // RaiseCanExecuteChanged must follow every flag change for bound buttons to refresh.
            RunCamCommand = new DelegateCommand(RunCam, () => { return !camStarted; });
            StopCamCommand = new DelegateCommand(StopCam, () => { return camStarted; });
            SaveSettingsCommand = new DelegateCommand(SaveSettings);
            BackCommand = new DelegateCommand(GoBack);

            NamesOfSettingsProperties = new List<string>{"SelectedCamIndex", "SelectedMicIndex", "RecordVideo"};
        }

        /// <summary>
        /// Returns to the completed-avatar view for the avatar this screen was opened with.
        /// </summary>
        private void GoBack()
        {
            NavigationParameters p = new NavigationParameters();
            p.Add("uuid", AvatarUuid);
            _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri("AvatarCompleteView", UriKind.Relative), p);
        }

        public ImageSource AvatarPreview
        {
            get { return _image; }
            set
            {
                _image = value;
                RaisePropertyChanged("AvatarPreview");
            }
        }

        private void PluginManagementViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (NamesOfSettingsProperties.Contains(e.PropertyName))
            {
                SaveSettings();
            }
        }

        /// <summary>
        /// Runs the base fill first. The avatar directory is then set only when the last avatar
        /// recorded in app config exists on disk, otherwise whatever the loaded settings held is
        /// kept. record_video always comes from RecordVideo.
        /// </summary>
        public override void FillSettings(Settings settings)
        {
            base.FillSettings(settings);
            if (_fsService.DoesAvatarExist(_appconfigService.LastAvatarUuid))
            {
                settings.avatar_directory = _fsService.GetAvatarDirectory(_appconfigService.LastAvatarUuid);
            }
            settings.record_video = RecordVideo;
        }

        /// <summary>
        /// Loads the stored settings, or starts from defaults when none exist, and overwrites only
        /// the fields FillSettings sets, so other stored values survive the save.
        /// </summary>
        private void SaveSettings()
        {
            Settings settings = _settingsService.LoadSettings();
            if (settings == null)
            {
                settings = new Settings();
            }
            FillSettings(settings);
            _settingsService.SaveSettings(settings);
        }

        /// <summary>
        /// Stops streaming when the garbage collector finalizes this view model, which happens on
        /// the finalizer thread.
        /// </summary>
        ~PluginManagementViewModel()
        {
            _cameraPluginService.StopStreaming();
        }

        /// <summary>
        /// Static, so the started state is shared by every instance and is reachable from the
        /// static ErrorCb.
        /// </summary>
        static bool camStarted = false;


        /// <summary>
        /// Invoked through callback when native streaming finishes; it clears the flag regardless
        /// of the err value.
        /// </summary>
        private static void ErrorCb(bool err)
        {
            camStarted = false;
        }


        string AvatarUuid;

        /// <summary>
        /// The flag is set before streaming starts so a repeated invocation is ignored; the stream
        /// uses the directory of AvatarUuid and the camera and microphone at the selected indexes.
        /// </summary>
        private void RunCam()
        {
            if (!camStarted)
            {
                camStarted = true;
                StopCamCommand.RaiseCanExecuteChanged();
                RunCamCommand.RaiseCanExecuteChanged();

                _cameraPluginService.StartStreaming(_fsService.GetAvatarDirectory(AvatarUuid), Cameras[SelectedCamIndex], Microphones[SelectedMicIndex], callback);
                _analyticsService.TrackEventAsync(DisplayName, "Start Animation", "");
            }
        }

        /// <summary>
        /// Clears the flag and refreshes both commands before stopping the stream, mirroring
        /// RunCam.
        /// </summary>
        private void StopCam()
        {
            if (camStarted)
            {
                camStarted = false;
                StopCamCommand.RaiseCanExecuteChanged();
                RunCamCommand.RaiseCanExecuteChanged();
                _cameraPluginService.StopStreaming();
                _analyticsService.TrackEventAsync(DisplayName, "Stop Animation", "");
            }
        }


        public DelegateCommand RunCamCommand { get; private set; }
        public DelegateCommand SaveSettingsCommand { get; private set; }
        public DelegateCommand StopCamCommand { get; private set; }

        /// <summary>
        /// Returning true lets Prism reuse this instance whenever its view is navigated to again.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        private bool _recordVideo;
        public bool RecordVideo
        {
            get => _recordVideo; 
            set
            {
                _recordVideo = value;
                RaisePropertyChanged("RecordVideo");
            }
        }

        /// <summary>
        /// Used as the analytics category for the start and stop animation events.
        /// </summary>
        public string DisplayName => "Animation Settings";

        public override void ReadSettings(Settings settings)
        {
            base.ReadSettings(settings);
            RecordVideo = settings.record_video;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _analyticsService.TrackNamedAsync(this);
            AvatarUuid = navigationContext.Parameters["uuid"] as string;
            string previewFile = navigationContext.Parameters["preview"] as string;
            
            // File.Exists returns false for a null path, so a missing preview parameter leaves the
            // current preview unchanged.
            if (File.Exists(previewFile))
            {
                AvatarPreview = _fsService.ReadImageSource(previewFile);
            }

            var settings = _settingsService.LoadSettings();
            ResetDevices(settings);

            // Subscribing after ResetDevices means property changes raised while loading settings
            // do not trigger a save; OnNavigatedFrom removes the handler so repeated visits do not
            // stack subscriptions.
            PropertyChanged += PluginManagementViewModel_PropertyChanged;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            PropertyChanged -= PluginManagementViewModel_PropertyChanged;
        }
    }
}
