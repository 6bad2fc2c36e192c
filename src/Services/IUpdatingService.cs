using System;
using System.Threading.Tasks;

namespace ElraVio.Vcp.Services
{
    /// <summary>
    /// Checking for updates and download/update logik
    /// </summary>
    public interface IUpdatingService
    {
        /// <summary>
        /// Early determinated state
        /// </summary>
        UpdatingStateEnum CurrentState { get; }

        /// <summary>
        /// Events of downloading complete
        /// </summary>
        event Action<bool> DownloadingComplete;

        /// <summary>
        /// Events of downloading changes
        /// </summary>
        event Action<int> DownloadingProgressChanged;

        /// <summary>
        /// Start downloading new app version
        /// </summary>
        void DownloadUpdatesAsync();

        /// <summary>
        /// Start app update
        /// </summary>
        bool TryUpdateApp();

        /// <summary>
        /// Cancel the downloading of new versions
        /// </summary>
        void CancelDownloading();

        /// <summary>
        /// DownloadUpdatesAsync returns void, so its outcome arrives only through the download
        /// events. This method returns a Task that callers can await to see completion and
        /// exceptions.
        /// </summary>
        Task RunUpdateCheckTask(UpdatingCheckModeEnum updatingCheckMode);
    }
}
