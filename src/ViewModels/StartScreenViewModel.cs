/*
 * Runs the start screen where the user picks a photo for a new avatar, either from disk or through
 * the QR provider shown in a nested photo provider region. Both file paths, the disk picker and
 * files arriving through AvatarGenerationRequestedEvent, load the image under a uuid. They ask for
 * confirmation when the image is under 1000 pixels on a side, then open the avatar generation view
 * with that uuid. Declining the low-resolution prompt reopens the disk picker. Leaving the screen
 * publishes CancelImagePollingEvent so the QR provider stops polling.
 */
using ElraVio.Vcp.Config;
using ElraVio.Vcp.Events;
using ElraVio.Vcp.Services;
using GoogleAnalyticsTracker.Simple;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;

using System.Drawing;

namespace ElraVio.Vcp.ViewModels
{
    public class StartScreenViewModel : BindableBase, INavigationAware, INamed
    {

        private readonly IFileSystemService _fsService;

        private readonly IRegionManager _regionManager;

        private readonly IAppConfigService _appConfigService;
        private readonly IDialogService _dialogService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IApplicationRunningModeService _applicationRunningModeService;
        private readonly IEventAggregator _ea;

        public DelegateCommand BackCommand { get; private set; }

        /// <summary>
        /// Minimum width and height in pixels; an image below this in either dimension triggers the
        /// low-resolution prompt.
        /// </summary>
        const int MinSizeOfImage = 1000;

        public StartScreenViewModel(IFileSystemService fsService, IRegionManager regionManager, IAppConfigService appConfigService, IDialogService dialogService, IAnalyticsService analyticsService, IApplicationRunningModeService applicationRunningModeService, IEventAggregator ea)
        {
            _fsService = fsService;
            _regionManager = regionManager;
            _appConfigService = appConfigService;
            _dialogService = dialogService;
            _analyticsService = analyticsService;
            _applicationRunningModeService = applicationRunningModeService;
            _ea = ea;
           

            GenerateFromFileCommand = new DelegateCommand(GenerateFromFile);
            GenerateFromExternalFileCommand = new DelegateCommand<string>(GenerateFromExternalFile);
            NavigateCommand = new DelegateCommand<string>(Navigate);
            TabSwitchCommand = new DelegateCommand<string>(TabSwitchCommandHandler);
            // Back is disabled on first start; OnNavigatedTo re-evaluates this each time the
            // screen is shown.
            BackCommand = new DelegateCommand(GoBack, () =>
            {
                return _applicationRunningModeService.DetectCurrentRunningMode() != RunningMode.FirstStart;
            });
            // Lets other parts of the app start generation from a file path, with the same size
            // check as the command.
            _ea.GetEvent<AvatarGenerationRequestedEvent>().Subscribe(GenerateFromExternalFile);
        }

        public DelegateCommand<string> TabSwitchCommand { get; set; }


        /// <summary>
        /// Only "qr" and "disk" switch the provider; any other parameter is ignored.
        /// </summary>
        private void TabSwitchCommandHandler(string param)
        {
            if (param == "qr") NavigatePhotoProvider("QrCodeImageProviderView");

            else if (param == "disk") NavigatePhotoProvider("DragAndDropImageView");
        }

        /// <summary>
        /// Returns to the last avatar recorded in app config, passing code 0 along with its uuid.
        /// </summary>
        private void GoBack()
        {
            NavigationParameters p = new NavigationParameters();
            p.Add("uuid", _appConfigService.LastAvatarUuid);
            p.Add("code", 0);
            _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri("AvatarCompleteView", UriKind.Relative), p);
        }

        private void GenerateFromExternalFile(string file)
        {
            // load
            var uuid = _fsService.LoadFromPath(file);
            GenerateByUuid(uuid);
        }

        private void NavigatePhotoProvider(string path)
        {
            if (path != null)
            {
                // Unlike Navigate, this targets the nested PhotoProviderRegion and also accepts
                // absolute URIs.
                _regionManager.RequestNavigate("PhotoProviderRegion", new Uri(path, UriKind.RelativeOrAbsolute));
            }
        }

        private void Navigate(string path)
        {
            if (path != null)
            {
                _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri(path, UriKind.Relative));
            }
        }

        public DelegateCommand<string> NavigateCommand { get; private set; }

        private void GenerateFromFile()
        {
            // track
            _analyticsService.TrackEventAsync(DisplayName, "Generate Avatar From File");

            // load
            var uuid = _fsService.LoadFromDisk();

            // A null or empty uuid means nothing was loaded, so no navigation happens.
            if (string.IsNullOrEmpty(uuid))
                return;

            // get resolution
            Point imageSize = _fsService.GetImageSize(uuid);
            bool generate = true;
            // Sizes that are not both positive skip the check. For example, 1200x800 prompts
            // because the height is under 1000, while 0x0 goes straight to generation.
            if (imageSize.X > 0 && imageSize.Y > 0)
            {
                if (imageSize.X < MinSizeOfImage || imageSize.Y < MinSizeOfImage)
                {
                    // show dialog
                    string displayErrorMessage = "This photo is too low resolution. You can get a better avatar by generating a higher quality photo (recommended resolution at least 1000x1000).";
                    string yesAnswer = "Use this photo";
                    string noAnswer = "Pick a diferent photo";
                    // Prism's ShowDialog is modal, so the callback has already set generate when
                    // the check below runs; a result other than OK or Cancel keeps generate true.
                    _dialogService.ShowDialog("OptionSelectionDialog", new DialogParameters("message=" + displayErrorMessage + "&no=" + noAnswer + "&yes=" + yesAnswer), r =>
                    {
                        if (r.Result == ButtonResult.OK) {
                            generate = true;
                        }
                        else if (r.Result == ButtonResult.Cancel)
                        {
                            generate = false;
                        }
                    });
                }
            }
            if (generate)
            {
                NavigationParameters p = new NavigationParameters();
                p.Add("uuid", uuid);
                _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri("AvatarGenerationIdleView", UriKind.Relative), p);
            } else
            {
                // Declining reopens the picker, and each further decline recurses one level
                // deeper.
                GenerateFromFile();
            }
        }

        /// <summary>
        /// Runs the same size check as GenerateFromFile on an image already loaded from a path;
        /// declining falls back to the disk picker, not the external path.
        /// </summary>
        private void GenerateByUuid(string uuid)
        {
            if (string.IsNullOrEmpty(uuid))
                return;

            // get resolution
            Point imageSize = _fsService.GetImageSize(uuid);
            bool generate = true;
            if (imageSize.X > 0 && imageSize.Y > 0)
            {
                if (imageSize.X < MinSizeOfImage || imageSize.Y < MinSizeOfImage)
                {
                    // show dialog
                    string displayErrorMessage = "This photo is too low resolution. You can get a better avatar by generating a higher quality photo (recommended resolution at least 1000x1000).";
                    string yesAnswer = "Use this photo";
                    string noAnswer = "Pick a diferent photo";
                    _dialogService.ShowDialog("OptionSelectionDialog", new DialogParameters("message=" + displayErrorMessage + "&no=" + noAnswer + "&yes=" + yesAnswer), r =>
                    {
                        if (r.Result == ButtonResult.OK) { 
                            generate = true;
                        }
                        else if (r.Result == ButtonResult.Cancel)
                        {
                            generate = false;
                        }
                    });
                }
            }
            if (generate)
            {
                NavigationParameters p = new NavigationParameters();
                p.Add("uuid", uuid);
                _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri("AvatarGenerationIdleView", UriKind.Relative), p);
            } else
            {
                GenerateFromFile();
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _analyticsService.TrackNamedAsync(this);
            // Only a boxed true bool opens the file picker; any other value, or no value, shows
            // the QR provider.
            if (navigationContext.Parameters["generateFromFile"] is bool param && param)
            {
                GenerateFromFile();
            } else
            {
                NavigatePhotoProvider("QrCodeImageProviderView");
            }
            BackCommand.RaiseCanExecuteChanged();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // QrCodeImageProviderViewModel subscribes to this event and cancels its polling.
            _ea.GetEvent<CancelImagePollingEvent>().Publish();
        }

        public DelegateCommand GenerateFromFileCommand { get; private set; }
        public DelegateCommand<string> GenerateFromExternalFileCommand { get; private set; }

        /// <summary>
        /// Used as the analytics category, and read when this instance is passed to
        /// TrackNamedAsync.
        /// </summary>
        public string DisplayName => "Pick an image";
    }
}
