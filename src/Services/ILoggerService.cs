using ElraVio.Vcp.NativeMethods;
using NLog;
using NLog.Layouts;
using NLog.Targets;

namespace ElraVio.Vcp.Services
{
    /// <summary>
    /// Represents a common logger service
    /// </summary>
    public interface ILoggerService
    {
        /// <summary>
        /// Exposes the NLog Logger itself, so callers log through it directly.
        /// </summary>
        Logger Logger { get; }

        string DirLogs { get; }
    }
}
