namespace ElraVio.Vcp.Config
{
    /// <summary>
    /// Names and sizes shared by the views
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Region names must match the names the views declare in XAML, or navigation finds no
        /// region.
        /// </summary>
        public static class Navigation
        {
            /// <summary>Region of the main window that the screens are navigated in</summary>
            public const string ContentRegion = "ContentRegion";
        }

        public static class SettingsDialog
        {
            /// <summary>Distance between the settings dialog and the point it was opened from</summary>
            public const double Margin = 10d;
        }
    }
}
