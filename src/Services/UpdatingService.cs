/*
 * Checks a remote server for a newer application version, downloads the matching installer and
 * launches it. The constructor starts one check immediately and an hourly DispatcherTimer; every
 * check goes through HandleTimerEvent, which stores the result and publishes
 * UpdateStateChangedEvent, and RunUpdateCheckTask skips a new check while the stored one is still
 * running. CheckForUpdates sets latestVersion, from which DownloadUpdatesAsync derives
 * installerName, and TryUpdateApp starts that same file, so a successful check, then a download,
 * must precede installation. Progress and completion reach subscribers through the two Action
 * events.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Threading;
using ElraVio.Vcp.Events;
using Prism.Events;

namespace ElraVio.Vcp.Services
{
    /// <summary>
    /// Update service
    /// </summary>
    public class UpdatingService : IUpdatingService
    {
        #region Fields

        /// <summary>
        /// Application config service
        /// </summary>
        private readonly IAppConfigService _appConfigService;

        /// <summary>
        /// Analytics service
        /// </summary>
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// File system service
        /// </summary>
        private readonly IFileSystemService _fs;

        /// <summary>
        /// Logger service
        /// </summary>
        private readonly ILoggerService _logger;

        /// <summary>
        /// Network service
        /// </summary>
        private readonly INetworkService _networkService;

        /// <summary>
        /// Event aggregator
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        #endregion

        /// <summary>
        /// Events of downloading complete
        /// </summary>
        public event Action<bool> DownloadingComplete;

        /// <summary>
        /// Events of downloading changes
        /// </summary>
        public event Action<int> DownloadingProgressChanged;

        /// <summary>
        /// Resetting _lastProgressValue to -1 lets the next download report its first percentage
        /// even if it equals the last one seen; e.g. a download that ended at 100 followed by one
        /// starting at 0 still forwards 0. Analytics gets the outcome before subscribers are
        /// called.
        /// </summary>
        private void InvokeDownloadingComplete(bool isSuccess)
        {
            _lastProgressValue = -1;
            _analyticsService.TrackEventAsync("Update", "Download", isSuccess ? "Downloaded" : "Not downloaded");

            if (DownloadingComplete != null)
            {
                DownloadingComplete(isSuccess);
            }
        }

        /// <summary>
        /// Start to check for updates every hour
        /// </summary>
        private void StartTimer()
        {
            // The first check starts at once with no delay and is stored in TimerTask, so a manual
            // RunUpdateCheckTask issued meanwhile does not start a second one.
            TimerTask = HandleTimerEvent(UpdatingCheckModeEnum.Auto);

            // A DispatcherTimer raises Tick on the dispatcher of the thread that creates it, so
            // TimerTickHandler runs on the thread that constructed this service.
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += TimerTickHandler;
            // TimeSpan(1, 0, 0) is one hour; the first tick comes an hour after Start, and the
            // check above covers startup.
            dispatcherTimer.Interval = new TimeSpan(1, 0, 0);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// With the default delay of 0 the wait completes at once. currentState is written before
        /// publishing, so subscribers that read CurrentState inside their handler see the new
        /// value; if CheckForUpdates throws, neither the state nor the event changes and the fault
        /// stays on the returned task.
        /// </summary>
        private async Task HandleTimerEvent(UpdatingCheckModeEnum updatingCheckMode, int delay = 0)
        {
            await Task.Delay(delay);
            
            var state = await CheckForUpdates();
            currentState = state;
            _eventAggregator.GetEvent<UpdateStateChangedEvent>().Publish(new UpdatingState(state, updatingCheckMode));
        }

        /// <summary>
        /// A new check starts only when none is stored or the stored one has finished; IsCompleted
        /// is also true for faulted or canceled tasks, so a failed check does not block later ones.
        /// The check itself runs in TimerTask, not in the task this method returns.
        /// </summary>
        public async Task RunUpdateCheckTask(UpdatingCheckModeEnum updatingCheckMode)
        {
            if (TimerTask == null || TimerTask.IsCompleted)
            {
                TimerTask = HandleTimerEvent(updatingCheckMode);
            }
        }

        /// <summary>
        /// Each hourly tick asks for an Auto check, which is skipped if the previous check is still
        /// running.
        /// </summary>
        private void TimerTickHandler(object sender, EventArgs e)
        {
            RunUpdateCheckTask(UpdatingCheckModeEnum.Auto);
        }

        /// <summary>
        /// Backed by currentState, which HandleTimerEvent writes directly and CheckForUpdatesAsync
        /// through the private setter; both paths share the same storage.
        /// </summary>
        public UpdatingStateEnum CurrentState
        {
            get { return currentState; }
            private set { currentState = value; }
        }

        /// <summary>
        /// Runs a check outside the TimerTask guard, so it can overlap a timer check, reports the
        /// mode as Unknown and does not publish UpdateStateChangedEvent; any exception ends in a
        /// NoUpdates result.
        /// </summary>
        public async Task<UpdatingState> CheckForUpdatesAsync()
        {
            try
            {
                var state = await CheckForUpdates();
                CurrentState = state;
                
                return new UpdatingState(state, UpdatingCheckModeEnum.Unknown);
            }
            catch (Exception exception)
            {
                _logger.Logger.Error(exception, "Exception during checking for updates");
                CurrentState = UpdatingStateEnum.NoUpdates;

                return new UpdatingState(CurrentState, UpdatingCheckModeEnum.Unknown);
            }
        }

        public void DownloadUpdatesAsync()
        {
            try
            {
                _analyticsService.TrackEventAsync("Update", "Download", "");
                var folder = _fs.DirUpdates;
                _fs.CleanDirectory(folder);

                // Stored in a field because TryUpdateApp rebuilds the local path from it. It is
                // null when no check has parsed a version yet, or after the last one failed to
                // parse, and then the download ends at once with DownloadingComplete(false).
                installerName = DeterminateDownloadingFile();
                if (string.IsNullOrWhiteSpace(installerName))
                {
                    _logger.Logger.Error("Couldn't determinate file to download");
                    InvokeDownloadingComplete(false);

                    return;
                }
                // A fresh WebClient per download; keeping it in the field lets CancelDownloading
                // reach the latest one, and the handlers below are attached to this instance only.
                webClient = new WebClient();
                // Plain concatenation with no separator inserted, so the server address has to end
                // with one; the installer is requested from the same location as the version file.
                var uri = $"{updateServer}{installerName}";
                var localFile = Path.Combine(folder, installerName);
                
                _logger.Logger.Info("Downloading updates. Installer name: {0}, installer url: {1}, installer local file: {2}",
                    installerName, uri, localFile);

                // WebClient raises progress many times per percent, so only changes are forwarded;
                // e.g. events 3, 3, 3, 4 forward 3 and 4. _lastProgressValue advances even with no
                // subscriber, while logging happens only when one is attached.
                webClient.DownloadProgressChanged += (o, e) =>
                {
                    if (e.ProgressPercentage == _lastProgressValue)
                    {
                        return;
                    }
                    
                    _lastProgressValue = e.ProgressPercentage;
                    if (DownloadingProgressChanged != null)
                    {
                        _logger.Logger.Info("Updates downloading progress: {0}%", e.ProgressPercentage);
                        DownloadingProgressChanged(e.ProgressPercentage);
                    }
                };
                // Success requires both no error and no cancellation; a cancel after
                // CancelDownloading arrives with Error null and Cancelled true, is logged as info
                // and still reports false.
                webClient.DownloadFileCompleted += (o, e) =>
                {
                    if (e.Error == null)
                    {
                        _logger.Logger.Info("Update downloaded: cancelled: {0}", e.Cancelled);
                    }
                    else
                    {
                        _logger.Logger.Error(e.Error, "Update downloading failed");
                    }
                    InvokeDownloadingComplete(!e.Cancelled && e.Error == null);
                };

                // An empty proxy makes the download connect directly, ignoring system proxy
                // settings, whereas the version check goes through the HttpClient from the network
                // service.
                webClient.Proxy = GlobalProxySelection.GetEmptyWebProxy();
                // Returns before the file arrives; the result comes only through
                // DownloadFileCompleted. Errors thrown synchronously here, such as a malformed
                // URI, go to the catch below and report false.
                webClient.DownloadFileAsync(new Uri(uri), localFile);
            }
            catch (Exception exception)
            {
                _logger.Logger.Error(exception, "Exception during downlaoding updates");
                InvokeDownloadingComplete(false);
            }
        }

        /// <summary>
        /// Uses installerName from the last DownloadUpdatesAsync call and returns true as soon as
        /// the process starts, without waiting for it. If the file at that path is missing,
        /// Process.Start throws and the catch returns false.
        /// </summary>
        public bool TryUpdateApp()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(installerName))
                {
                    _logger.Logger.Error("Couldn't update application: installer was determinated");
                    return false;
                }
                
                var localFile = Path.Combine(_fs.DirUpdates, installerName);
                _logger.Logger.Info("Start update app: {0}", localFile);
                _analyticsService.TrackEventAsync("Update", "Install", "");
                
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = localFile;
                startInfo.WindowStyle = ProcessWindowStyle.Normal;
                startInfo.CreateNoWindow = false;
                startInfo.Arguments = "--auto-update";
                Process.Start(startInfo);
                
                return true;
            }
            catch (Exception exception)
            {
                _logger.Logger.Error(exception, "Exception during running MSI installer");
                return false;
            }
        }

        /// <summary>
        /// Cancel the downloading of new versions
        /// </summary>
        public void CancelDownloading()
        {
            // Affects only the most recent WebClient; its completion handler then reports false
            // through DownloadingComplete. Before any download has started, nothing happens.
            try
            {
                if (webClient != null)
                {
                    webClient.CancelAsync();
                }
            }
            catch (Exception exception)
            {
                _logger.Logger.Error(exception, "Exception during cancelling downloading updates");
            }
        }

        /// <summary>
        /// Check for updates
        /// </summary>
        private async Task<UpdatingStateEnum> CheckForUpdates()
        {
            _logger.Logger.Info("Starting check for updates");
            try
            {
                // ServicePointManager settings are process-wide, so this assignment also changes
                // the protocols for every other connection made through it in the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 |
                                                       SecurityProtocolType.Tls12;
                // A malformed AppVersion throws here inside the try and ends the check as
                // NoUpdates.
                currentVersion = new Version(_appConfigService.AppVersion);
                var httpClient = _networkService.GetNewHttpClient(false);

                // The version file URL is updateServer followed by versionFile, built the same way
                // as the installer URL.
                var versionInfo = await httpClient.GetStringAsync($"{updateServer}{versionFile}");

                _logger.Logger.Info("CheckForUpdates: got version info: {0}", versionInfo);

                // Both CRLF and LF line endings are accepted and only the first line is used; e.g.
                // "2.4.0\r\nnotes" splits into "2.4.0" and "notes".
                var versionInfoArray = versionInfo.Split(new[] {"\r\n", "\n"}, StringSplitOptions.None);
                if (versionInfoArray.Length < 1 || versionInfoArray[0] == null)
                {
                    _logger.Logger.Warn("CheckForUpdates: couldn't determinate latest version. Version info: {0}", versionInfo);
                    return UpdatingStateEnum.NoUpdates;
                }

                // TryParse sets latestVersion to null when parsing fails, so a bad version file
                // clears a version found by an earlier check and a later download finds no
                // installer. An exception thrown before this line leaves the earlier value in
                // place.
                if (!Version.TryParse(versionInfoArray[0], out latestVersion))
                {
                    _logger.Logger.Warn("CheckForUpdates: couldn't parse latest version: {0}", versionInfoArray[0]);
                    return UpdatingStateEnum.NoUpdates;
                }
            }
            catch (Exception exception)
            {
                _logger.Logger.Error(exception, "Exception during getting latest version file");
                return UpdatingStateEnum.NoUpdates;
            }    

            // Version compares major, minor, build and revision in turn, with missing parts
            // counting as -1; e.g. latest "2.4.0" against current "2.3.9" gives UpdateAvailable,
            // and "1.2.0" against "1.2" also does, because build 0 is greater than -1.
            if (latestVersion.CompareTo(currentVersion) > 0)
            {
                _logger.Logger.Info("Update availbale");
                return UpdatingStateEnum.UpdateAvailable;
            }

            _logger.Logger.Info("There are no updates");
            return UpdatingStateEnum.NoUpdates;
        }

        /// <summary>
        /// Determinate the downloading file
        /// </summary>
        /// <returns>Downloading file</returns>
        private string DeterminateDownloadingFile()
        {
            // Null until a check has parsed a version, and again after a failed parse.
            if (latestVersion == null)
            {
                _logger.Logger.Error("Couldn't determinate downloading file - latest version is null");
                return null;
            }

            // Version.ToString prints only the parts that were parsed, so a version file with
            // "2.4" yields a name ending in "-2.4.exe", while "2.4.0" yields "-2.4.0.exe".
            return string.Format(setupFilePattern, latestVersion);
        }

        #region Constants

        /// <summary>
        /// Read from application settings by the field initializer, which runs before the
        /// constructor body, so the address is set before StartTimer starts the first check.
        /// </summary>
        protected readonly string updateServer = Properties.Settings.Default.UpdateServerAddress;

        protected readonly string setupFilePattern = "RemoteFace-install-{0}.exe";

        protected readonly string versionFile = "app.version";
        
        /// <summary>
        /// Latest version available for download
        /// </summary>
        private Version latestVersion;

        /// <summary>
        /// Web client for downloading updates
        /// </summary>
        private WebClient webClient;
        
        /// <summary>
        /// Current app version
        /// </summary>
        private Version currentVersion;

        /// <summary>
        /// -1 matches no real percentage, so the first progress event of each download is always
        /// forwarded.
        /// </summary>
        private int _lastProgressValue = -1;

        /// <summary>
        /// Timer for checking updates
        /// </summary>
        private DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Task for checking for updates
        /// </summary>
        private Task TimerTask;

        #endregion

        /// <summary>
        /// Written by DownloadUpdatesAsync and read by TryUpdateApp; it stays from the last
        /// download until the next one replaces it.
        /// </summary>
        private string installerName;

        /// <summary>
        /// Starts as NotChecking, the enum's zero value, and keeps that value until the first check
        /// finishes.
        /// </summary>
        private UpdatingStateEnum currentState;
        
        public UpdatingService(IAppConfigService appConfigService, IAnalyticsService analyticsService,
            IFileSystemService fs, ILoggerService logger, INetworkService networkService, IEventAggregator ea)
        {
            _appConfigService = appConfigService;
            _analyticsService = analyticsService;
            _fs = fs;
            _logger = logger;
            _networkService = networkService;
            _eventAggregator = ea;

            // The dependencies are assigned first because the check started here uses the logger,
            // network, config and event services. Task.Delay(0) is already complete, so the first
            // check runs synchronously inside the constructor up to its first await, and the
            // hourly timer ticks only while this thread's dispatcher is running.
            StartTimer();
        }
    }
}
