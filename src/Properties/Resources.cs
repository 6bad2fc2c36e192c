using System.Drawing;

namespace ElraVio.Vcp.Properties
{
    /// <summary>
    /// Application resources: its name, the avatar pipeline parameters and the tray icon
    /// </summary>
    internal static class Resources
    {
        internal const string AppName = "RemoteFace";

        /// <summary>Resources JSON handed to the avatar engine with each generation</summary>
        internal const string pipelineParams = "{\"pipeline\": \"head\"}";

        /// <summary>
        /// Each read creates a new Icon from the embedded stream; the caller owns it and must
        /// dispose it, as ClearNotifyIcon does.
        /// </summary>
        internal static Icon RemoteFaceIconBold
            => new Icon(typeof(Resources).Assembly.GetManifestResourceStream("RemoteFaceIconBold.ico"));
    }
}
