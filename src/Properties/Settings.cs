using System.Configuration;

namespace ElraVio.Vcp.Properties
{
    /// <summary>
    /// User settings of the application, and the addresses of the servers it talks to (App.config)
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// One shared, synchronized instance, so reads and writes from different threads go through
        /// a lock.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// User-scoped values are stored per user and written only by Save; AppConfigService saves
        /// after every set.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastAvatarChosen
        {
            get => (string)this[nameof(LastAvatarChosen)];
            set => this[nameof(LastAvatarChosen)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ClientId
        {
            get => (string)this[nameof(ClientId)];
            set => this[nameof(ClientId)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Email
        {
            get => (string)this[nameof(Email)];
            set => this[nameof(Email)] = value;
        }

        /// <summary>
        /// Email and both tokens are stored as encoded text; read and write them only through
        /// AppConfigService, which applies Encode and Decode.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string AccessToken
        {
            get => (string)this[nameof(AccessToken)];
            set => this[nameof(AccessToken)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RefreshToken
        {
            get => (string)this[nameof(RefreshToken)];
            set => this[nameof(RefreshToken)] = value;
        }

        /// <summary>
        /// A settings file for a new version starts with this default, True, so AppConfigService
        /// runs Upgrade once and then stores false.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpgradeRequired
        {
            get => (bool)this[nameof(UpgradeRequired)];
            set => this[nameof(UpgradeRequired)] = value;
        }

        /// <summary>Sign-in, subscription and selfie server</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://api.vcam-service.example")]
        public string ServerAddress => (string)this[nameof(ServerAddress)];

        /// <summary>Folder of the released installers and app.version</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://releases.example/remote-face-win/")]
        public string UpdateServerAddress => (string)this[nameof(UpdateServerAddress)];
    }
}
