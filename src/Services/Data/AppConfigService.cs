using ElraVio.Vcp.Helpers;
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
                Settings.Default.LastAvatarChosen = value;
                Settings.Default.Save();
            }
        }

        public string ClientId
        {
            get => Settings.Default.ClientId;
            set
            {
                Settings.Default.ClientId = value;
                Settings.Default.Save();
            }
        }
        public string AccessToken
        {
            get => Settings.Default.AccessToken.Decode();
            set
            {
                Settings.Default.AccessToken = value.Encode();
                Settings.Default.Save();
            }
        }

        public string Login
        {
            get => Settings.Default.Email.Decode();
            set
            {
                Settings.Default.Email = value.Encode();
                Settings.Default.Save();
            }
        }


        public string RefreshToken
        {
            get => Settings.Default.RefreshToken.Decode();
            set
            {
                Settings.Default.RefreshToken = value.Encode();
                Settings.Default.Save();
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
            if (Settings.Default.UpgradeRequired)
            {
                Settings.Default.Upgrade();
                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
            }
            _logger.Logger.Info("AppConfigService created");
        }   
    }
}
