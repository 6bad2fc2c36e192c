/*
 * Drives the main window: it chooses which view fills the content region and reacts to sign-in,
 * sign-out, update and subscription events published through the event aggregator. Startup runs
 * through OnWindowLoaded, which first routes by stored credentials and then checks hardware
 * support, shutting the app down after a notice if the check fails. Sign-in leads to
 * SelectStartingView, which picks the guide, avatar regeneration or the finished-avatar screen
 * from the detected running mode. Two flags keep a repeated event from stacking a second update or
 * subscription dialog while one is already open.
 */
using System;
using System.Windows;
using ElraVio.Vcp.Config;
using ElraVio.Vcp.Events;
using ElraVio.Vcp.NativeMethods;
using ElraVio.Vcp.Services;
using ElraVio.Vcp.Views;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace ElraVio.Vcp.ViewModels
{
    public class MainWindowViewModel : BindableBase
    {
        private readonly IRegionManager _regionManager;
        private readonly IApplicationRunningModeService _applicationRunningModeService;
        private readonly ILoggerService _logger;
        private readonly IAppConfigService _appConfigService;
        private readonly IApplicationAppearanceService _appAppearanceService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IEventAggregator _ea;
        private readonly IDialogService _dialogService;
        private readonly INetworkService _networkService;
        /// <summary>
        /// True from the moment the update prompt opens until the user declines it or the update
        /// progress dialog closes.
        /// </summary>
        private bool IsUpdateDialogVisible = false;
        private bool _inactiveSubscriptionDialogOpen;

        public MainWindowViewModel(
            IRegionManager regionManager,
            IDialogService dialogService,
            ILoggerService logger,
            IAppConfigService appConfigService,
            IAnalyticsService analyticsService,
            IEventAggregator ea,
            INetworkService networkService,
            IApplicationRunningModeService applicationRunningModeService,
            IApplicationAppearanceService appAppearanceService)
        {
            _appConfigService = appConfigService;
            _applicationRunningModeService = applicationRunningModeService;
            _logger = logger;
            _regionManager = regionManager;
            _analyticsService = analyticsService;
            // An analytics session starts as soon as the main window's view model is created.
            _analyticsService.StartSession();
            _networkService = networkService;
            _appAppearanceService = appAppearanceService;

            _ea = ea;
            // This handler runs on the publisher's thread, while the three below are marshalled to
            // the UI thread.
            _ea.GetEvent<UpdateRequestedByUserEvent>().Subscribe(UpdateRequested);
            _ea.GetEvent<SignedInEvent>().Subscribe(SignedInHandler, ThreadOption.UIThread);
            _ea.GetEvent<SignedOutEvent>().Subscribe(SignedOutHandler, ThreadOption.UIThread);
            _ea.GetEvent<SubscriptionInactiveEvent>().Subscribe(SubscriptionInactiveHandler, ThreadOption.UIThread);

            _dialogService = dialogService;
            NavigateCommand = new DelegateCommand<string>(Navigate);
            CloseWindowCommand = new DelegateCommand(CloseWindow);
        }

        private void SignedOutHandler()
        {
            _logger.Logger.Info("Signed Out");
            // Sign-out always returns the content region to the sign-in screen.
            _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri(nameof(SignInView), UriKind.Relative));
        }

        private void SignedInHandler(string email)
        {
            _logger.Logger.Info("Signed in as {0}", email);
            SelectStartingView(email);
        }

        private void StartUpdate()
        {
            _dialogService.ShowDialog("UpdateProgressDialog",
                                      new DialogParameters(""),
                                      r => IsUpdateDialogVisible = false);
        }

        private void UpdateRequested()
        {
            // Ignores repeated requests while a prompt or an update is already on screen.
            if (IsUpdateDialogVisible) return;

            var title = "RemoteFace Update Available!";
            var message = $"Would you like to install it now?";
            var noResult = "Not now";
            var yesResult = "Update";
            IsUpdateDialogVisible = true;
            // The keys match those the option selection dialog reads. Only an OK result, from the
            // "true" button, starts the update, and any other result clears the flag.
            _dialogService.ShowDialog("OptionSelectionDialog",
                                      new DialogParameters($"title={title}&message={message}&no={noResult}&yes={yesResult}"),
                                      r =>
                                      {
                                          if (r.Result == ButtonResult.OK)
                                          {
                                              StartUpdate();
                                          }
                                          else
                                          {
                                              IsUpdateDialogVisible = false;
                                          }
                                      });
            
        }

        public string DevWarningText => $"THIS IS DEV BUILD. ONLY FOR INTERNAL USAGE. {_appConfigService.AppVersion}";
        /// <summary>
        /// Always collapsed, so the dev warning text is never shown.
        /// </summary>
        public Visibility DevWarningSignatureVisibility => Visibility.Collapsed;

        private void Navigate(string path)
        {
            // A null path from the command is ignored, and any other value is used as a relative
            // view name.
            if (path != null)
            {
                _regionManager.RequestNavigate(Constants.Navigation.ContentRegion,
                                               new Uri(path, UriKind.Relative));
            }
        }

        public void SignIn()
        {
            // A missing login or access token sends the user to sign in. Otherwise the idle
            // sign-in view is shown, which suggests the stored credentials are reused.
            if (string.IsNullOrEmpty(_appConfigService.Login)
                || string.IsNullOrEmpty(_appConfigService.AccessToken))
            {
                _logger.Logger.Info("User is not logged in");
                _regionManager.RequestNavigate(Constants.Navigation.ContentRegion,
                                               new Uri(nameof(SignInView), UriKind.Relative));
            }
            else
            {
                _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri(nameof(SignInIdleView), UriKind.Relative));
            }
        }

        public void OnWindowLoaded()
        {
            // Navigation happens before the hardware check, so a failing check shows its notice
            // over the first screen.
            SignIn();
            _logger.Logger.Info("Checking HW capabilities...");
            var hwSupportCheck = RemoteFaceNativeMethods.CheckHardwareSupported();
            // Only these two results stop the app: after the modal notice closes, the close
            // callback calls ExitApplication. Any other result lets startup continue.
            if (hwSupportCheck == RemoteFaceHardwareCheckResult.REMOTE_FACE_HW_NON_AVX_CPU)
            {
                _logger.Logger.Error("There is no AVX extension!");
                var msg = "Oops... Your CPU doesn't meet the system requirements. It doesn't have AVX extension.\n" +
                         "The app will be closed.";
                _dialogService.ShowDialog("NotificationDialog",
                                         new DialogParameters($"message={msg}&width=600&height=170"),
                                         r =>
                                         {
                                             _appAppearanceService.ExitApplication();
                                         });
            }
            else if (hwSupportCheck == RemoteFaceHardwareCheckResult.REMOTE_FACE_HW_OPENGL_VER_TOO_OLD)
            {
                _logger.Logger.Error("OpenGL version isn't supported!");
                var msg = "Oops... Your OpenGL version isn't supported! The minimum required version is 3.3.\n" +
                         "The app will be closed.";
                _dialogService.ShowDialog("NotificationDialog",
                                          new DialogParameters($"message={msg}&width=600&height=170"),
                                          r =>
                                          {
                                              _appAppearanceService.ExitApplication();
                                          });
            }
        }

        private void SubscriptionInactiveHandler()
        {
            // Stops repeated inactive-subscription events from stacking notices, and the flag
            // resets when the notice closes.
            if (_inactiveSubscriptionDialogOpen) return;
            _inactiveSubscriptionDialogOpen = true;
            string message = "Subscription not active. \n Please visit your account at app-portal.example to update your subscription.";
            _dialogService.ShowDialog("NotificationDialog",
                                      new DialogParameters($"message={message}&width=600&height=170"),
                                      r =>
                                      {
                                          _inactiveSubscriptionDialogOpen = false;
                                      });
        }

        public void SelectStartingView(string userEmail)
        {
            var runningMode = _applicationRunningModeService.DetectCurrentRunningMode(userEmail);
            // Any mode other than FirstStart means an avatar already exists, so its uuid is passed
            // to the next view.
            if (runningMode != RunningMode.FirstStart)
            {
                _logger.Logger.Info("Avatar chosen and exists!");
                var lastAvatarUuidParameters = new NavigationParameters();
                lastAvatarUuidParameters.Add("uuid", _appConfigService.LastAvatarUuid);
                if (runningMode == RunningMode.NeedsRecalculation)
                {
                    _logger.Logger.Info("Avatar needs to be regenerated!");
                    // Regeneration goes to the generation view with recalculation=true, while the
                    // normal case goes to the complete view with code 0.
                    lastAvatarUuidParameters.Add("recalculation", true);
                    _regionManager.RequestNavigate(Constants.Navigation.ContentRegion,
                        new Uri(nameof(AvatarGenerationIdleView), UriKind.Relative),
                        lastAvatarUuidParameters);
                }
                else
                {
                    lastAvatarUuidParameters.Add("code", 0);
                    _regionManager.RequestNavigate(Constants.Navigation.ContentRegion,
                        new Uri(nameof(AvatarCompleteView), UriKind.Relative),
                        lastAvatarUuidParameters);
                }
            }
            else
            {
                _logger.Logger.Info("Opening guide");
                // Only a first start opens the guide.
                _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri(nameof(GuideView), UriKind.Relative));
            }
        }

        private void CloseWindow() { }

        public DelegateCommand CloseWindowCommand { get; private set; }

        public DelegateCommand<string> NavigateCommand { get; private set; }
    }
}
