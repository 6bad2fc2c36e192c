/*
 * Exposes the app's persisted settings and version information. Every setter writes to the user
 * settings and saves at once. Token and login values pass through Encode on write and Decode on
 * read, so the stored form differs from the returned form. Version values are read live from the
 * executing assembly, the OS and the native avatar library. The constructor migrates settings from
 * an earlier version when the UpgradeRequired flag is set.
 */
using ElraVio.Vcp.NativeMethods;
using ElraVio.Vcp.Properties;
using ElraVio.Vcp.Utils;
using System;
using System.Reflection;

namespace ElraVio.Vcp.Services
{
    public class AppConfigService: IAppConfigService
    {
        private readonly ILoggerService _logger;

        public string LastAvatarUuid
        {
            get => Properties.Settings.Default.LastAvatarChosen;
            set
            {
                Properties.Settings.Default.LastAvatarChosen = value;
                Properties.Settings.Default.Save();
            }
        }

        public string ClientId
        {
            get => Properties.Settings.Default.ClientId;
            set
            {
                Properties.Settings.Default.ClientId = value;
                Properties.Settings.Default.Save();
            }
        }
        public string AccessToken
        {
            // Decode passes an empty stored value through unchanged and returns null when the
            // stored text is not valid Base64.
            get => Properties.Settings.Default.AccessToken.Decode();
            set
            {
                Properties.Settings.Default.AccessToken = value.Encode();
                Properties.Settings.Default.Save();
            }
        }

        public string Login
        {
            get => Properties.Settings.Default.Email.Decode();
            set
            {
                Properties.Settings.Default.Email = value.Encode();
                Properties.Settings.Default.Save();
            }
        }


        public string RefreshToken
        {
            get => Properties.Settings.Default.RefreshToken.Decode();
            set
            {
                Properties.Settings.Default.RefreshToken = value.Encode();
                Properties.Settings.Default.Save();
            }
        }

        public string AppVersion
        {
            get => Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public string OsVersion
        {
            get => Environment.OSVersion.ToString();
        }

        /// <summary>
        /// On any native error it logs and returns new Version(), which is 0.0.
        /// ApplicationRunningModeService never finds 0.0 greater than an avatar version, so no
        /// recalculation follows.
        /// </summary>
        public Version AppAvatarVersion
        {
            get
            {
                System.Version avatarVersion;
                try
                {
                    avatarVersion = ElraVioNativeMethods.GetAvatarVersion();
                    _logger.Logger.Info("Version of app avatars: {0}", avatarVersion);
                }
                catch (System.Exception e)
                {
                    _logger.Logger.Error( e, "Got an error during app avatar version obtaining");
                    return new System.Version();
                }
                return avatarVersion;
            }
        }

        public AppConfigService(ILoggerService logger)
        {
            _logger = logger;
            _logger.Logger.Info("Creating AppConfigService...");
            // Upgrade copies values saved by the previous settings version; clearing and saving
            // the flag limits this to one run.
            if (Properties.Settings.Default.UpgradeRequired)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.UpgradeRequired = false;
                Properties.Settings.Default.Save();
            }
            _logger.Logger.Info("AppConfigService created");
        }   
    }
}
