/*
 * Backs the Settings dialog, which shows the signed-in user and offers share, sign-out,
 * update-check and quit commands that each forward to an injected service. The user name is read
 * from the network service at construction and then kept current through SignedInEvent. The
 * dialog's position comes from the optional "top" and "left" parameters when it opens. Closing
 * raises RequestClose with an empty result.
 */
using ElraVio.Vcp.Events;
using ElraVio.Vcp.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Windows;

namespace ElraVio.Vcp.ViewModels.Dialogs
{
    /// <summary>
    /// Dialog window view model used for Settings
    /// </summary>
    /// <seealso cref="Prism.Mvvm.BindableBase" />
    /// <seealso cref="Prism.Services.Dialogs.IDialogAware" />
    public class SettingsDialogViewModel : BindableBase, IDialogAware
    {
        private IRegionManager _regionManager;
        private readonly IEventAggregator _ea;
        private readonly INetworkService _networkService;
	    public DelegateCommand ShareCommand { get; private set; }

        private const string LinkToShare = @"https://app-portal.example/";

        private string _user;
        /// <summary>
        /// Longer user names are cut to this many characters, with an ellipsis added for display.
        /// </summary>
        private const int MAX_USER_EMAIL_DISPLAY_LENGTH = 30;
        private readonly IDialogService _dialogService;
        private readonly IUpdatingService _updateService;
        private readonly IApplicationAppearanceService _applicationAppearanceService;
	    public DelegateCommand SignOutCommand { get; set; }
        public DelegateCommand CheckUpdatesCommand { get; set; }
        public DelegateCommand QuitCommand { get; set; }

	    public string Title
	    {
		    get { return "Settings"; }
	    }

        public event Action<IDialogResult> RequestClose;

	    /// <summary>
	    /// Sends an empty DialogResult, so the dialog service reports no particular button.
	    /// </summary>
	    public void CloseDialog()
	    {
		    RequestClose?.Invoke(new DialogResult());
	    }

        /// <summary>
        /// Copies the constant to the clipboard and brings the main window forward. It then shows a
        /// modal notification sized 400 by 170, whose keys match what the notification dialog reads
        /// on opening. The close callback does nothing.
        /// </summary>
        private void Share()
        {
            Clipboard.SetText(LinkToShare);
            var message = "Link to the RemoteFace website has been copied to clipboard!";
            Application.Current.MainWindow.Activate();
            _dialogService.ShowDialog("NotificationDialog",
                                      new DialogParameters($"message={message}&width=400&height=170"),
                                      r => { });
        }

        public SettingsDialogViewModel(IRegionManager regionManager, IEventAggregator ea, INetworkService networkService, IDialogService dialogService, 
            IUpdatingService updatingService, IApplicationAppearanceService applicationAppearanceService)
        {
            _regionManager = regionManager;
            _ea = ea;
            // Subscribing here keeps User in step with later sign-ins while this dialog instance
            // exists.
            _ea.GetEvent<SignedInEvent>().Subscribe(SignedIn);
            _networkService = networkService;
            User = _networkService.Login;
            _dialogService = dialogService;
            _updateService = updatingService;
            _applicationAppearanceService = applicationAppearanceService;
            SignOutCommand = new DelegateCommand(SignOut);
            ShareCommand = new DelegateCommand(Share);
            CheckUpdatesCommand = new DelegateCommand(CheckUpdates);
            QuitCommand = new DelegateCommand(AppQuit);
        }

        private void AppQuit()
        {
            _applicationAppearanceService.ExitApplication();
        }

        private void CheckUpdates()
        {
            // Passes the Manual mode, which tells the updating service that the user asked for
            // this check.
            _updateService.RunUpdateCheckTask(UpdatingCheckModeEnum.Manual);
        }

        private void SignedIn(string name)
        {
            User = name;
        }

        public string User
        {
            get => _user;
            set
            {
                // Example: a 35-character email keeps its first 30 characters plus "...", so 33
                // characters are shown, while a 30-character one is kept whole.
                if (value.Length > MAX_USER_EMAIL_DISPLAY_LENGTH)
                {
                    _user = $"{value.Substring(0, MAX_USER_EMAIL_DISPLAY_LENGTH)}...";
                }
                else
                {
                    _user = value;
                }
                RaisePropertyChanged(nameof(User));
            }
        }

        private void SignOut()
        {
            _networkService.SignOut();
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {

        }

        /// <summary>
        /// Window offsets bound by the view, and they stay 0 unless the opener passes them.
        /// </summary>
        private double _topOffset;
        private double _leftOffset;

        public double TopOffset
        {
            get => _topOffset;
            set
            {
                _topOffset = value;
                RaisePropertyChanged(nameof(TopOffset));
            }
        }

        public double LeftOffset 
        {
            get => _leftOffset;
            set
            {
                _leftOffset = value;
                RaisePropertyChanged(nameof(LeftOffset));
            }
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // Each offset is applied only when its key is present, so a missing key leaves the
            // previous value in place.
            if (parameters.ContainsKey("top"))
            {
                TopOffset = parameters.GetValue<double>("top");
            }
            if (parameters.ContainsKey("left"))
            {
                LeftOffset = parameters.GetValue<double>("left");
            }
        }
    }
}
