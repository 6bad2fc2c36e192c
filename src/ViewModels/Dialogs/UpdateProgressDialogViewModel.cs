/*
 * Runs the update download dialog as a small state machine. Construction subscribes to the
 * updating service, enters DOWNLOADING and starts the download. Progress events update a
 * percentage, and the completion event moves to SUCCESS, FAILED or CANCELED. The single button
 * calls CloseDialog, which cancels, closes, or closes and installs depending on the state.
 * CanCloseDialog keeps the window open during the download, and OnDialogClosed detaches the
 * service events.
 */
using ElraVio.Vcp.Services;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Windows;

namespace ElraVio.Vcp.ViewModels.Dialogs
{
    public class UpdateProgressDialogViewModel: BindableBase, IDialogAware
    {
        private string _status;
        private string _progressText;
        const string UPDATE_FAILED_MSG = "Update failed";
        const string UPDATE_CANCELED_MSG = "Update canceled";
        const string DOWNLOAD_SUCCEED = "Update downloaded";
        const string APP_WILL_BE_CLOSED_MESSAGE = "Application will be closed in order to install the downloaded update.";
        const string DOWNLOADING_UPDATES_MSG = "Downloading update...";

        /// <summary>
        /// INITIAL and CANCELLING have no case in SetUiState, so entering them changes only the
        /// stored state and leaves the bound UI as it was.
        /// </summary>
        enum DialogState
        {
            INITIAL,
            DOWNLOADING,
            CANCELLING,
            CANCELED,
            FAILED,
            SUCCESS
        }


        private DialogState _currentDialogState;


        private string _messageText = "";

        private readonly IUpdatingService _updatingService;
        private readonly IApplicationAppearanceService _applicationAppearanceService;
        private System.Threading.Tasks.TaskFactory uiFactory;
        private readonly ILoggerService _logger;

        /// <summary>
        /// The state is stored first, so CloseDialog and UpdatesDownloadingComplete see it; each
        /// property setter then raises PropertyChanged for the bindings.
        /// </summary>
        void SetUiState(DialogState state)
        {
            _currentDialogState = state;

            switch (state)
            {
                case DialogState.DOWNLOADING:
                    {
                        this.Status = DOWNLOADING_UPDATES_MSG;
                        DisplayProgress = true;
                        this.ButtonText = "Cancel";
                        // Blocks window close requests through CanCloseDialog until the download
                        // completes.
                        canClose = false;
                        break;
                    }
                case DialogState.FAILED:
                    {
                        DisplayProgress = false;
                        this.Status = UPDATE_FAILED_MSG;
                        this.ButtonText = "Close";
                        canClose = true;
                        break;
                    }
                case DialogState.CANCELED:
                    {
                        DisplayProgress = false;
                        this.Status = UPDATE_CANCELED_MSG;
                        this.ButtonText = "Close";
                        canClose = true;
                        break;
                    }
                case DialogState.SUCCESS:
                    {
                        DisplayProgress = false;
                        DisplayCancelButton = true;
                        this.Status = DOWNLOAD_SUCCEED;
                        this.ButtonText = "Install";
                        // The warning is shown because Install shuts the app down in CloseDialog
                        // when the update starts.
                        MessageText = APP_WILL_BE_CLOSED_MESSAGE;
                        canClose = true;
                        break;
                    }
            }
        }

        public string Status
        {
            get => _status; set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }
        public string ProgressText
        {
            get => _progressText;
            set
            {
                _progressText = value;
                RaisePropertyChanged("ProgressText");
            }
        }
        public string MessageText
        {
            get => _messageText; set
            {
                _messageText = value;
                RaisePropertyChanged("MessageText");
            }
        }

        public event Action<IDialogResult> RequestClose;
        public DelegateCommand CloseDialogCommand { get; set; }

        public UpdateProgressDialogViewModel(IUpdatingService updatingService, ILoggerService logger
            , IApplicationAppearanceService applicationAppearanceService)
        {
            _logger = logger;
            _updatingService = updatingService;
            _applicationAppearanceService = applicationAppearanceService;
            // Handlers are attached before the download starts, so no progress or completion event
            // is missed.
            _updatingService.DownloadingComplete += UpdatesDownloadingComplete;
            _updatingService.DownloadingProgressChanged += UpdatesDownloadingProgressChanged;
            CloseDialogCommand = new DelegateCommand(CloseDialog);
            SetUiState(DialogState.DOWNLOADING);
            uiFactory = new System.Threading.Tasks.TaskFactory(System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
            // The returned task is not awaited; results arrive only through the two events.
            updatingService.DownloadUpdatesAsync();
        }

        /// <summary>
        /// In DOWNLOADING, the state becomes CANCELLING and a cancel is requested, and the dialog
        /// stays open until completion is reported. In CANCELLING or INITIAL a press does nothing,
        /// so repeated clicks send only one cancel.
        /// </summary>
        void CloseDialog()
        {
            if (_currentDialogState == DialogState.DOWNLOADING)
            {
                SetUiState(DialogState.CANCELLING);
                _updatingService.CancelDownloading();
            } else if (_currentDialogState == DialogState.FAILED || _currentDialogState == DialogState.CANCELED )
            {
                // Failure and cancellation both close with Cancel; only a finished download closes
                // with OK.
                RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
            } else if (_currentDialogState == DialogState.SUCCESS)
            {
                // The dialog closes before installing. The tray icon is removed and the app shuts
                // down only when TryUpdateApp returns true; otherwise the app keeps running.
                RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
                if (_updatingService.TryUpdateApp())
                {
                    _applicationAppearanceService.ClearNotifyIcon();
                    Application.Current.Shutdown();
                }
            }
        }

        private bool _displayProgress;
        public bool DisplayProgress
        {
            get { return _displayProgress; }
            set
            {
                _displayProgress = value;
                RaisePropertyChanged("DisplayProgress");
            }
        }

        private bool _displayCancelButton = true;
        public bool DisplayCancelButton
        {
            get { return _displayCancelButton; }
            set
            {
                _displayCancelButton = value;
                RaisePropertyChanged("DisplayCancelButton");
            }
        }

        private string _buttonText;
        public string ButtonText
        {
            get { return _buttonText; }
            set
            {
                _buttonText = value;
                RaisePropertyChanged("ButtonText");
            }
        }

        private void UpdatesDownloadingProgressChanged(int progress)
        {   
            // A progress of 42 shows "42%".
            ProgressText = $"{progress}%";
        }

        private void UpdatesDownloadingComplete(bool success)
        {
            // A failed completion after a cancel request counts as CANCELED; any other failure is
            // FAILED.
            if (!success)
            {
                if (_currentDialogState == DialogState.CANCELLING)
                {
                    SetUiState(DialogState.CANCELED);
                }
                else
                {
                    SetUiState(DialogState.FAILED);
                }
            } else
            {
                SetUiState(DialogState.SUCCESS);
            }
        }

        public string Title { get; set; }
        
        bool canClose;
        /// <summary>
        /// The dialog host asks this before closing; it returns false while downloading.
        /// </summary>
        public bool CanCloseDialog()
        {
            return canClose;
        }

        /// <summary>
        /// Detaching stops the service from calling into this instance, and from keeping a
        /// reference to it, after the dialog is gone.
        /// </summary>
        public void OnDialogClosed()
        {
            _updatingService.DownloadingComplete -= UpdatesDownloadingComplete;
            _updatingService.DownloadingProgressChanged -= UpdatesDownloadingProgressChanged;
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            
        }
    }
}
