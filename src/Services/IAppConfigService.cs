/*
 * Contract for stored application configuration: the last avatar uuid, client id, login and access
 * and refresh tokens are read-write, while the app, OS and avatar versions are read-only.
 */
using System;

namespace ElraVio.Vcp.Services
{
    /// <summary>
    /// Interface represents app configuration service
    /// </summary>
    public interface IAppConfigService
    {
        string LastAvatarUuid { get; set; }

        string ClientId { get; set; }

        string AppVersion { get; }

        string OsVersion { get; }

        string Login { get; set; }

        string AccessToken { get; set; }

        string RefreshToken { get; set; }

        Version AppAvatarVersion { get; }
    }
}
