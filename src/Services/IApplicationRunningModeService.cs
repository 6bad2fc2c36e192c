/*
 * Defines the running-mode states and a contract that picks the current one, optionally for a
 * given user; user defaults to null.
 */
using ElraVio.Vcp.Services.Auth;

namespace ElraVio.Vcp.Services
{
    public enum RunningMode
    {
        Unknown,
        FirstStart,
        HasCalculatedFirstAvatar,
        NeedsRecalculation
    }

    public interface IApplicationRunningModeService
    {
        RunningMode DetectCurrentRunningMode(string user = null);
    }
}
