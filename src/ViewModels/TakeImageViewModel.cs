/*
 * Backs the selfie screen: it shows the camera capture area while the view is navigated to, and
 * hides it when the user leaves. A captured image is logged to analytics, saved through the file
 * system service and handed on. The app moves to the confirm screen and ImageCapturedEvent is
 * published with the saved file. The back command returns to the start screen.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ElraVio.Vcp.Config;
using ElraVio.Vcp.Events;
using ElraVio.Vcp.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace ElraVio.Vcp.ViewModels
{
    public class TakeImageViewModel : BindableBase, INavigationAware, INamed
    {
        private IRegionManager _regionManager;
        private IEventAggregator _ea;
        private IFileSystemService _fs;
        private IDialogService _dialogService;
        private IAnalyticsService _analyticsService;
        public DelegateCommand BackCommand { get; private set; }
        private Visibility _cameraCaptureVisibility = Visibility.Collapsed;

        public TakeImageViewModel(
            IRegionManager regionManager,
            IEventAggregator ea,
            IFileSystemService fsService,
            IDialogService dialogService,
            IAnalyticsService analyticsService)
        {
            _analyticsService = analyticsService;
            _regionManager = regionManager;
            _ea = ea;
            _fs = fsService;
            _dialogService = dialogService;
            BackCommand = new DelegateCommand(BackToPreviousScreen);
        }

        private void BackToPreviousScreen()
        {
            _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri(nameof(Views.StartScreenView), UriKind.Relative));
        }

        /// <summary>
        /// Returning true lets navigation reuse this instance rather than creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Hiding the capture area on leaving means it is shown again only by OnNavigatedTo.
            CameraCaptureVisibility = Visibility.Collapsed;
        }

        public Visibility CameraCaptureVisibility
        {
            get => _cameraCaptureVisibility;
            set
            {
                _cameraCaptureVisibility = value;
                RaisePropertyChanged(nameof(CameraCaptureVisibility));
            }
        }

        public string DisplayName => "Take a selfie";

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The screen is tracked under DisplayName, "Take a selfie", each time it is shown.
            _analyticsService.TrackNamedAsync(this);
            CameraCaptureVisibility = Visibility.Visible;
        }

        internal void CaptureImage(ImageSource img)
        {
            // Records the captured image's size, for example "W = 640, H = 480".
            _analyticsService.TrackEventAsync(DisplayName,
                                              "Capture Image",
                                              $"W = {img.Width}, H = {img.Height}");
            var file = _fs.SaveCameraCapture(img);
            _regionManager.RequestNavigate(Constants.Navigation.ContentRegion,
                                           new Uri(nameof(Views.ConfirmImageView), UriKind.Relative));
            // The event carries the result of SaveCameraCapture, and it is published after
            // navigation to the confirm view has been requested.
            _ea.GetEvent<ImageCapturedEvent>().Publish(file);
        }
    }
}
