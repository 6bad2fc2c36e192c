/*
 * Shows the photo just captured and lets the user either discard it or start avatar generation
 * from it. ImageUpdated, fired by ImageCapturedEvent, stores the image uuid and loads the picture.
 * RetakeCommand deletes that image and returns to TakeImageView. ConfirmCommand checks the
 * resolution, may ask the user, and navigates either to AvatarGenerationIdleView with the uuid or
 * to StartScreenView with generateFromFile set.
 */
using ElraVio.Vcp.Config;
using ElraVio.Vcp.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ElraVio.Vcp.Events;
using Prism.Services.Dialogs;

namespace ElraVio.Vcp.ViewModels
{
    public class ConfirmImageViewModel : BindableBase
    {
        private IEventAggregator _ea;
        private IRegionManager _regionManager;
        private IFileSystemService _fs;
        private ILoggerService _logger;
        private IDialogService _dialogService;
        private IAnalyticsService _analyticsService;
        /// <summary>
        /// Minimum pixel width and height; a photo below this on either side triggers the
        /// low-resolution prompt.
        /// </summary>
        private const int MinSizeOfImage = 1000;
        public DelegateCommand RetakeCommand { get; private set; }
        public DelegateCommand ConfirmCommand { get; private set; }

        private ImageSource _image;

        public ConfirmImageViewModel(  IRegionManager region , IEventAggregator ea, IFileSystemService fs,
                        ILoggerService logger,
                        IDialogService dialogService,
                        IAnalyticsService analyticsService)
        {
            ConfirmCommand = new DelegateCommand(GenerateAvatar);
            RetakeCommand = new DelegateCommand(RetakeImage);
            _ea = ea;
            _ea.GetEvent<Events.ImageCapturedEvent>().Subscribe(ImageUpdated);
            _regionManager = region;
            _fs = fs;
            _logger = logger;
            _dialogService = dialogService;
            _analyticsService = analyticsService;
        }

        private void RetakeImage() {
            _analyticsService.TrackEventAsync("Take a selfie", "Retake" , "");
            _logger.Logger.Info("Retake image");
            _fs.RemoveImage(ImageUuid);
            _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri("TakeImageView", UriKind.Relative));
        }
        private void GenerateAvatar()
        {

            bool proceed = true;
            // The cast needs CapturedImage to be a BitmapSource. Either side below 1000 triggers
            // the prompt: 1200x800 does, 1000x1000 does not.
            if (((BitmapSource)_image).PixelWidth < MinSizeOfImage || ((BitmapSource)_image).PixelHeight < MinSizeOfImage)
            {
                string message = "This photo is too low resolution. You can get a better avatar by generating a higher quality photo with a smartphone (recommended resolution at least 1000x1000).";
                string yesAnswer = "Use this photo";
                string noAnswer = "Upload from disk";

                // Prism's ShowDialog is modal, so the callback has set proceed before the branch
                // below reads it. Only Cancel turns proceed off; OK or any other result keeps it
                // true.
                _dialogService.ShowDialog("OptionSelectionDialog",
                                                new DialogParameters($"message={message}&no={noAnswer}&yes={yesAnswer}"),
                                                    r =>
                                                        {
                                                            if (r.Result == ButtonResult.OK)
                                                            {
                                                                proceed = true;
                                                            }
                                                            else if (r.Result == ButtonResult.Cancel)
                                                            {
                                                                proceed = false;
                                                            }
                                                        });

            }

            NavigationParameters param = new NavigationParameters();

            if (proceed)
            {
                _logger.Logger.Info("Generate avatar {uuid}", ImageUuid);
                param.Add("uuid", ImageUuid);
                _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri("AvatarGenerationIdleView", UriKind.Relative), param);
            }
            else
            {
                // Sent to StartScreenView when the user picked the upload-from-disk answer.
                param.Add("generateFromFile", true);

                _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri("StartScreenView", UriKind.Relative), param);
            }
        }

        public ImageSource CapturedImage
        {
            get => _image;
            set { _image = value; RaisePropertyChanged(nameof(CapturedImage)); }
        }

        private string ImageUuid { get; set; }

        /// <summary>
        /// Has to run before either command: both use ImageUuid, and GenerateAvatar reads the image
        /// loaded here.
        /// </summary>
        private void ImageUpdated( string uuid )
        {
            ImageUuid = uuid;
            string fn = _fs.GetImage(ImageUuid);
            CapturedImage = _fs.ReadImageSource(fn);
        }
    }
}
