/*
 * Shows a QR code that sends a smartphone to a selfie upload page, then waits for the photo and
 * opens avatar generation with it. OnNavigatedTo resets the view to a spinner, creates a
 * cancellation source and calls RequestQrCodeData, retrying every three seconds while that call
 * reports no internet. RequestQrCodeData fetches the upload page and polling URLs, renders and
 * displays the QR image, waits until the selfie page is visited, then polls for the file and saves
 * it as a new image. The shared cancellation source is cancelled on leaving the view or when
 * CancelImagePollingEvent is published, which ends the polling.
 */
using ElraVio.Vcp.Config;
using ElraVio.Vcp.Events;
using ElraVio.Vcp.Services;
using ElraVio.Vcp.Utils;
using GoogleAnalyticsTracker.Simple;
using NLog;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using QRCoder;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ElraVio.Vcp.ViewModels
{
    public class QrCodeImageProviderViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IFileSystemService _fileSystemService;
        private readonly INetworkService _networkService;
        public ILoggerService _logger { get; }
        private readonly IEventAggregator _ea;

        private QRCodeGenerator _qrGenerator;

        private Visibility _spinnerVisibility;
        private Visibility _qrVisibility;

        private BitmapImage _qrCodeImage;

        System.Threading.CancellationTokenSource _cancellationTokenSource;

        public QrCodeImageProviderViewModel(INetworkService networkService, IFileSystemService fileSystemService, IRegionManager regionManager, ILoggerService logger, IEventAggregator ea)
        {
            _regionManager = regionManager;
            _fileSystemService = fileSystemService;
            _networkService = networkService;
            _logger = logger;
            _ea = ea;
            // Other screens publish this event to stop polling, for example the start screen when
            // it is left.
            ea.GetEvent<CancelImagePollingEvent>().Subscribe(CancelImagePolling);
            _qrGenerator = new QRCodeGenerator();
        }

        private void CancelImagePolling()
        {
            _logger.Logger.Info("Image polling: cancel requested");
            // Cancels the source created by the latest OnNavigatedTo; tokens already handed to
            // pending network calls observe it.
            _cancellationTokenSource.Cancel();
        }

        const string QR_INITIAL_MESSAGE = "Scan this QR code with your smartphone to take a selfie";
        const string QR_DOWNLOADING_MESSAGE = "Downloading photo...";
        const string QR_SELFIE_PAGE_VISITED = "Great! Please use your smartphone to take a selfie.";
        const string QR_NO_INTERNET = "Trying to generate a QR code for your smartphone. Please check your internet connection.";
        
        string _qrStatusMessage;


        /// <summary>
        /// Encodes the text with QRCoder at error correction level Q, 20 pixels per module and a
        /// quiet zone around the code.
        /// </summary>
        private System.Drawing.Bitmap GenerateQrCode(string text)
        {
            return
                new QRCode(_qrGenerator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q))
                .GetGraphic(20, System.Drawing.Color.FromArgb(43, 43, 43), System.Drawing.Color.White, null, 15, 6, true);
        }

        public Visibility SpinnerVisibility { 
            get { return _spinnerVisibility; }
            set
            {
                _spinnerVisibility = value;
                RaisePropertyChanged("SpinnerVisibility");
            }
        }
        
        public Visibility QrVisibility
        {
            get { return _qrVisibility; }
            set
            {
                _qrVisibility = value;
                RaisePropertyChanged("QrVisibility");
            }
        }

        public BitmapImage QrCodeImage { 
            get => _qrCodeImage;
            set
            {
                _qrCodeImage = value;
                RaisePropertyChanged("QrCodeImage");
            }
        }

        /// <summary>
        /// Returns the selfie-details URL, the file polling URL and a bitmap encoding the upload
        /// page URL; the caller owns the bitmap and must dispose it.
        /// </summary>
        private async Task<QrData> ObtainFromServer(System.Threading.CancellationToken cancellationToken)
        {
            var qrData = await _networkService.GetQrCodeData(cancellationToken);
            _logger.Logger.Trace("Upload page url: {0}", qrData.upload_page_url);
            var bitmap = GenerateQrCode(qrData.upload_page_url);
            return new QrData()
            {
                SelfieDetailsUrl = qrData.url,
                QrImage = bitmap,
                PollUrl = qrData.file_url
            };
        }

        /// <summary>
        /// BitmapImage must be created for the UI thread, so the conversion and the visibility
        /// switch run through the dispatcher. Invoke is synchronous, so the bitmap is disposed only
        /// after the conversion has finished.
        /// </summary>
        private void DisplayQr(System.Drawing.Bitmap bitmap)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                QrCodeImage = bitmap.BitmapToImageSource();
                SpinnerVisibility = Visibility.Hidden;
                QrVisibility = Visibility.Visible;
            });
            bitmap.Dispose();
        }

        /// <summary>
        /// NoInternetException restores the spinner and is rethrown so OnNavigatedTo retries.
        /// Cancellation and any other exception are logged and end the attempt without navigating.
        /// </summary>
        private async Task RequestQrCodeData(System.Threading.CancellationToken cancellationToken)
        {
            byte[] fileData = null;
            try
            {
                // Waiting for server
                _logger.Logger.Trace("Obtaining data for QR generation");

                QrData qrData = await ObtainFromServer(cancellationToken);

                QrStatusMessage = QR_INITIAL_MESSAGE;

                // display qr
                _logger.Logger.Trace("Displaying QR");
                DisplayQr(qrData.QrImage);

                // send polling request to server
                _logger.Logger.Trace("Polling selfie status...");
                // Returns once the selfie details report that the upload page was visited; the
                // empty callback ignores progress.
                await _networkService.PollSelfieDetails(qrData.SelfieDetailsUrl, cancellationToken, () => { });

                QrStatusMessage = QR_SELFIE_PAGE_VISITED;

                _logger.Logger.Trace("Polling image...");
                // The callback switches the status text once the download starts; the returned
                // bytes are the photo.
                fileData = await _networkService.PollFileUrl(qrData.PollUrl, cancellationToken, () =>
                {
                    QrStatusMessage = QR_DOWNLOADING_MESSAGE;
                });

            } catch (NoInternetException e)
            {
                SpinnerVisibility = Visibility.Visible;
                QrVisibility = Visibility.Hidden;
                QrStatusMessage = QR_NO_INTERNET;
                throw e;
            }
            catch (OperationCanceledException e)
            {
                _logger.Logger.Info(e, "Operation canceled");
                return;
            }
            catch (Exception e)
            {
                _logger.Logger.Error(e, "Exception during qr obtaining/polling");
                return;
            }

            // Covers a cancellation that arrived after the polls returned without throwing, so a
            // late result does not cause navigation.
            if (cancellationToken.IsCancellationRequested)
            {
                _logger.Logger.Info("Operation canceled");
                return;
            }

            // The saved image gets a uuid, passed under the same "uuid" parameter name that
            // StartScreenViewModel uses for this view.
            if (fileData != null)
            {
                var uuid = _fileSystemService.SaveRawBytesAsImage(fileData);
                NavigationParameters p = new NavigationParameters();
                p.Add("uuid", uuid);
                _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri("AvatarGenerationIdleView", UriKind.Relative), p);
            }
        }

        /// <summary>
        /// The interface method returns void, so the retry loop runs as async void; every exception
        /// except NoInternetException is already handled inside RequestQrCodeData.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                QrStatusMessage = QR_INITIAL_MESSAGE;
                QrVisibility = Visibility.Hidden;
                SpinnerVisibility = Visibility.Visible;
            });

            // A new source per visit, because a source that has been cancelled cannot be reset.
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            bool noInternet = true;
            while (noInternet)
            {
                try
                {
                    await RequestQrCodeData(_cancellationTokenSource.Token);
                    noInternet = false;
                }
                catch (NoInternetException)
                {
                    // The delay is not given the token, so a cancellation during the wait is only
                    // seen once the next attempt runs.
                    await Task.Delay(3000);
                }
            }
        }

        public string QrStatusMessage
        {
            get => _qrStatusMessage;
            set
            {
                _qrStatusMessage = value;
                RaisePropertyChanged("QrStatusMessage");
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Leaving the view cancels any pending QR fetch or polling.
            CancelImagePolling();
        }
    }
}
