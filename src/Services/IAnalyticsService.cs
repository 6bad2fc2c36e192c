using System.Threading.Tasks;

namespace ElraVio.Vcp.Services
{
    /// <summary>
    /// Provides analytics storing
    /// </summary>
    public interface IAnalyticsService
    {
        /// <summary>
        /// Starts the reporting session
        /// </summary>
        /// <returns>The session start task</returns>
        Task StartSession();

        /// <summary>
        /// Ends the reporting session
        /// </summary>
        void EndSession();

        /// <summary>
        /// Track the provided named object
        /// </summary>
        /// <param name="named">The object being tracked</param>
        /// <returns>The track task</returns>
        Task TrackNamedAsync(INamed named);

        /// <summary>
        /// Tracks a view hit
        /// </summary>
        /// <param name="title">The title of the view being tracked</param>
        /// <param name="url">The URL being tracked</param>
        /// <returns>The track task</returns>
        Task TrackPageAsync(string title, string url);

        /// <summary>
        /// Tracks a user event
        /// </summary>
        /// <param name="category">The event category</param>
        /// <param name="action">The event action</param>
        /// <param name="label">The event label</param>
        /// <returns>The track task</returns>
        Task TrackEventAsync(string category, string action, string label = "");
    }
}
