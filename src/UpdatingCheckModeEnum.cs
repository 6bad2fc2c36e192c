namespace ElraVio.Vcp
{
    /// <summary>
    /// Update check mode
    /// </summary>
    public enum UpdatingCheckModeEnum
    {
        /// <summary>
        /// Unknown mode (may be used if any exception is made)
        /// </summary>
        Unknown,

        /// <summary>
        /// Manual mode (user has requested that check)
        /// </summary>
        Manual,

        /// <summary>
        /// Auto check mode (background check)
        /// </summary>
        Auto
    }
}
