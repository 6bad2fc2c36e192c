namespace ElraVio.Vcp.Services
{
    /// <summary>
    /// Details of the installed product
    /// </summary>
    public static class AppDetailsService
    {
        /// <summary>Name of the product's executable, without extension</summary>
        public const string ProductExecutableName = "RemoteFace";
    }
}
