namespace ElraVio.Vcp
{
    /// <summary>
    /// Strings that the application's instances and its launcher agree on
    /// </summary>
    public static class KnownStrings
    {
        /// <summary>Launch argument: start without showing the main window</summary>
        public const string SilentModeArg = "-silent";

        /// <summary>
        /// System-wide name that marks a running instance; every build must use the same name for
        /// the single-instance check to hold.
        /// </summary>
        public const string SingleInstanceMutexName = "RemoteFaceSingleInstanceMutex";

        /// <summary>Sent by a second start to the running instance</summary>
        public const string SingleInstanceStarted = "single_instance_started";

        /// <summary>Pipe that the running instance listens on for a second start</summary>
        public const string SingleInstancePipeName = "remoteFaceSingleInstancePipe";
    }
}
