/*
 * Owns the tray icon and the main window's visibility. Init must run once with the main window
 * before anything else uses them. It makes the window hide instead of close, creates the tray icon
 * and its menu, and wires clicks to the main window, the sub-window dialog or the update flow.
 * Update-state, sign-in and sign-out events arrive on the UI thread and drive balloons and the
 * Sign Out item. A pipe listener started in the constructor brings the window forward when a
 * second instance signals, and only ExitApplication lets a close request through.
 */
using ElraVio.Vcp.Events;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using ElraVio.Vcp.Properties;
using Prism.Events;
using ElraVio.Vcp.ViewModels.Dialogs;
using Prism.Services.Dialogs;
using ElraVio.Vcp.Utils;

namespace ElraVio.Vcp.Services
{
    public class ApplicationAppearanceService : IApplicationAppearanceService
    {
        /// <summary>
        /// Set at the end of Init and used to reject a second Init.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Set by ExitApplication so that Window_Closing stops cancelling close requests.
        /// </summary>
        private bool _isExit;
        private readonly ILoggerService _logger;
        private readonly IUpdatingService _updateService;
        private readonly INetworkService _networkService;
        private readonly IAppConfigService _appConfigService;
        private IEventAggregator _ea;
        private readonly IAnalyticsService _analyticsService;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Listens on the single-instance pipe from construction until ExitApplication stops it.
        /// </summary>
        private PipeEventsListener pipeEventsListener;

        /// <summary>
        /// Balloon display time in seconds; it is multiplied by 1000 because ShowBalloonTip takes
        /// milliseconds, giving 5000.
        /// </summary>
        private const int SECONDS_TO_SHOW_NOTIFICATION = 5;
        private NotifyIcon _notifyIcon;

        private Window MainWindow;

        private ToolStripItem _signOutToolTipItem;

        public bool IsInitialized
        {
            get { return _isInitialized; }
        }

        public ApplicationAppearanceService(IEventAggregator ea, IAnalyticsService analyticsService, ILoggerService logger
            , INetworkService networkService, IUpdatingService updatingService
            , IAppConfigService appConfigService
            , IDialogService dialogService)
        {
            _logger = logger;
            _updateService = updatingService;
            _networkService = networkService;
            _appConfigService = appConfigService;
            _ea = ea;
            _analyticsService = analyticsService;
            // ThreadOption.UIThread runs these handlers on the dispatcher, since they touch the
            // tray icon and its menu items.
            _ea.GetEvent<UpdateStateChangedEvent>().Subscribe(UpdateStateChangedHandler, ThreadOption.UIThread);
            _ea.GetEvent<SignedInEvent>().Subscribe(SignedIn, ThreadOption.UIThread);
            _ea.GetEvent<SignedOutEvent>().Subscribe(SignedOut, ThreadOption.UIThread);
            _dialogService = dialogService;
            pipeEventsListener = new PipeEventsListener(
                KnownStrings.SingleInstancePipeName, AnotherInstanceStarted);
        }

        /// <summary>
        /// The payload's content is ignored; any message counts as another instance starting.
        /// </summary>
        void AnotherInstanceStarted(string payload)
        {
            _logger.Logger.Info("Another instance of RemoteFace has been started");
            ShowMainWindow();
        }

        private void SignedOut()
        {
            // The menu item exists only after Init, so sign-in state changes before then are
            // dropped; CreateContextMenu reads IsLoggedIn directly to cover that.
            if (_signOutToolTipItem != null)
            {
                _signOutToolTipItem.Enabled = false;
            }
        }

        private void SignedIn(string user)
        {
            if (_signOutToolTipItem != null)
            {
                _signOutToolTipItem.Enabled = true;
            }
        }

        /// <summary>
        /// Uses _notifyIcon without a null check, so states must not be published before Init or
        /// after ClearNotifyIcon. An available update always shows a balloon, while "No updates
        /// found" is shown only for manual checks, so automatic checks stay silent.
        /// </summary>
        private void UpdateStateChangedHandler(UpdatingState state)
        {
            _logger.Logger.Info("Update check status: {0}", state.ToString());
            if (state.State == UpdatingStateEnum.UpdateAvailable)
            {
                _notifyIcon.Visible = true;
                _notifyIcon.ShowBalloonTip(SECONDS_TO_SHOW_NOTIFICATION * 1000
                    , "New version of RemoteFace is available!"
                    , "Click here to update.", ToolTipIcon.Info);
            } else
            {
                _logger.Logger.Info("Update is not available");
                if (state.CheckMode == UpdatingCheckModeEnum.Manual)
                {
                    _logger.Logger.Info("Update check mode: Manual");
                    _notifyIcon.Visible = true;
                    _notifyIcon.ShowBalloonTip(SECONDS_TO_SHOW_NOTIFICATION * 1000
                        , "No updates found"
                        , "You already use the latest version.", ToolTipIcon.Info);
                }
            }
        }

        /// <summary>
        /// The window is hidden rather than closed, so it can be shown again from the tray or by a
        /// second instance.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(!_isExit)
            {
                e.Cancel = true;
                MainWindow.Hide();
            }
        }

        /// <summary>
        /// Removes the tray icon if the service is finalized without ClearNotifyIcon having run.
        /// </summary>
        ~ApplicationAppearanceService()
        {
            ClearNotifyIcon();
        }

        /// <summary>
        /// After the first call the field is null, so later calls do nothing. DoEvents processes
        /// pending Windows Forms messages before returning.
        /// </summary>
        public void ClearNotifyIcon()
        {
            if(_notifyIcon != null)
            {
                _notifyIcon.Visible = false;
                _notifyIcon.Icon?.Dispose();
                _notifyIcon.Icon = null;
                _notifyIcon.Dispose();
                _notifyIcon = null;
                System.Windows.Forms.Application.DoEvents();
            }
        }

        /// <summary>
        /// Menu order is a disabled version label, Check for updates, Sign Out, then Quit. The
        /// version item is disabled so it only shows text.
        /// </summary>
        void CreateContextMenu()
        {
            _notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            _notifyIcon.ContextMenuStrip.Items.Add($"Version {_appConfigService.AppVersion}").Enabled = false;
            
            _notifyIcon.ContextMenuStrip.Items.Add("Check for updates")
                .Click += (object s, EventArgs e) =>
                {
                    CheckUpdates();
                };
            _signOutToolTipItem = _notifyIcon.ContextMenuStrip.Items.Add("Sign Out");
            _signOutToolTipItem .Click += (object s, EventArgs e) =>
                {
                    _networkService.SignOut();
                };
            // The initial state comes from the current login; later changes come from SignedIn and
            // SignedOut.
            _signOutToolTipItem.Enabled = _networkService.IsLoggedIn;
            _notifyIcon.ContextMenuStrip.Items.Add("Quit RemoteFace")
                .Click += (object s, EventArgs e) =>
                {
                    ExitApplication();
                };
        }

        /// <summary>
        /// Manual mode makes UpdateStateChangedHandler also report when no update is found.
        /// </summary>
        private void CheckUpdates() => _updateService.RunUpdateCheckTask(UpdatingCheckModeEnum.Manual);

        /// <summary>
        /// Requires Init to have set MainWindow. A visible window is restored from minimized and
        /// activated; a hidden one is shown.
        /// </summary>
        public void ShowMainWindow()
        {
            if(MainWindow.IsVisible)
            {
                if (MainWindow.WindowState == WindowState.Minimized)
                {
                    MainWindow.WindowState = WindowState.Normal;
                }
                MainWindow.Activate();
            } else { 
                MainWindow.Show();
            }
        }

        /// <summary>
        /// Throws on a second call. The icon is created before CreateContextMenu because the menu
        /// attaches to it.
        /// </summary>
        public void Init(Window window)
        {
            if (IsInitialized)
            {
                throw new Exception($"{nameof(ApplicationAppearanceService)} is already initialized");
            }
            MainWindow = window;
            MainWindow.Closing += Window_Closing;
            MainWindow.Closed += MainWindow_Closed;
            _notifyIcon = new NotifyIcon();
            _notifyIcon.BalloonTipClicked += BalloonTipClickedHandler;
            _notifyIcon.DoubleClick += delegate (object s, EventArgs args) { ShowMainWindow(); };
            _notifyIcon.Icon = Properties.Resources.RemoteFaceIconBold;
            _notifyIcon.Visible = true;
            _notifyIcon.BalloonTipClosed += BalloonTipClosed;
            _notifyIcon.MouseClick += NotifyLeftClick;
            CreateContextMenu();
            _isInitialized = true;
        }

        void ShowSubWindow()
        {
            _dialogService.Show("SubWindowDialog", new DialogParameters(), r => { });
        }

        /// <summary>
        /// Reacts to left clicks only, so right clicks still open the context menu; logged-out
        /// users get no sub window.
        /// </summary>
        private void NotifyLeftClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (_networkService.IsLoggedIn)
                {
                    ShowSubWindow();
                }
            }
        }

        private void UpdateRequestedByUser(object sender, EventArgs e)
        {
            ShowMainWindow();
            // The main window is shown first, then subscribers are told to start the update.
            _ea.GetEvent<UpdateRequestedByUserEvent>().Publish();
        }
        private void BalloonTipClickedHandler(object sender, EventArgs e)
        {
            // The same balloon also shows "No updates found", so a click acts only while an update
            // is available.
            if (_updateService.CurrentState == UpdatingStateEnum.UpdateAvailable)
            {
                UpdateRequestedByUser(sender, e);
            }
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // EndSession waits up to 5 seconds for the final hit, so this handler can block the UI
            // thread that long.
            _analyticsService.EndSession();
        }

        /// <summary>
        /// Order matters. The listener stops, and _isExit is set before any Close so Window_Closing
        /// lets the closes through. The tray icon is removed, other windows close first, and the
        /// main window closes last.
        /// </summary>
        public void ExitApplication()
        {
            pipeEventsListener.Stop();
            _isExit = true;
            ClearNotifyIcon();
            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                if (window != MainWindow)
                {
                    window.Close();
                }
            }
            MainWindow.Close();
        }

        private void BalloonTipClosed(object sender, EventArgs e)
        {
        }
    }
}
