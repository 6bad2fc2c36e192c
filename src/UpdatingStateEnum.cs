namespace ElraVio.Vcp
{
    /// <summary>
    /// Update state
    /// </summary>
    public enum UpdatingStateEnum
    {
        /// <summary>
        /// Checking for updates is not started (may be used after an exception)
        /// </summary>
        NotChecking,

        /// <summary>
        /// No updates
        /// </summary>
        NoUpdates,

        /// <summary>
        /// Updates available
        /// </summary>
        UpdateAvailable,
    }
}
