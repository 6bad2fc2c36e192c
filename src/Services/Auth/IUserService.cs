namespace ElraVio.Vcp.Services.Auth
{
    /// <summary>
    /// Represents an instance of the IUserService class
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// Gets a value indicating whether the user is logged in
        /// </summary>
        bool IsLoggedIn
        {
            // The setter is public, so any caller can change the flag.
            get; set;
        }
    }
}
