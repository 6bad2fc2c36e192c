using System.Security;
using ElraVio.Vcp;
using ElraVio.Vcp.Services;
using ElraVio.Vcp.Services.Auth;

namespace ElraVio.Vcp.Services.Auth
{
    /// <summary>
    /// Represents a common user service
    /// </summary>
    public class UserService : IUserService
    {
        /// <summary>
        /// No locking or change notification; the flag starts false and holds whatever was last
        /// set.
        /// </summary>
        private bool _isLoggedIn;
        
        /// <summary>
        /// Gets a value indicating whether the user is logged in
        /// </summary>
        public bool IsLoggedIn { get => _isLoggedIn; set => _isLoggedIn = value; }
    }
}
