/*
 * Works out the app's running mode from the user name, the last chosen avatar and version numbers,
 * and keeps it in a field. It runs once at construction and again after each avatar generation
 * with status code 0.
 */
using ElraVio.Vcp.Events;
using Prism.Events;
using System;

namespace ElraVio.Vcp.Services
{
    public class ApplicationRunningModeService: IApplicationRunningModeService
    {
        RunningMode _currentRunningMode;
        private readonly IFileSystemService _fs;
        private readonly IEventAggregator _ea;
        private readonly IAppConfigService _appconfigService;

        public ApplicationRunningModeService(IFileSystemService fs, IEventAggregator ea, IAppConfigService appConfigService)
        {
            _fs = fs;
            _ea = ea;
            _appconfigService = appConfigService;
            DetectCurrentRunningMode(null);
            _ea.GetEvent<AvatarGeneratedEvent>().Subscribe(AvatarGenerateEventHandler);
        }

        /// <summary>
        /// Only status code 0 triggers a new detection; other codes leave the mode unchanged.
        /// </summary>
        public void AvatarGenerateEventHandler(AvatarGenerationStatus status)
        {
            if(status.code == 0)
            {
                DetectCurrentRunningMode();
            }
        }

        /// <summary>
        /// The user comes from the argument, otherwise from the file-system service; with neither,
        /// the mode is Unknown and avatar settings are left alone.
        /// </summary>
        public RunningMode DetectCurrentRunningMode(string user = null)
        {
            string currentUser;
            if (user != null && !string.IsNullOrEmpty(user))
            {
                currentUser = user;
            } else if (!string.IsNullOrEmpty(_fs.UserName))
            {
                currentUser = _fs.UserName;
            } else
            {
                _currentRunningMode = RunningMode.Unknown;
                return _currentRunningMode;
            }
            string lastUuid = _appconfigService.LastAvatarUuid;
            // A missing or no-longer-existing avatar uuid is cleared from settings, so later
            // checks go straight to FirstStart.
            if (string.IsNullOrEmpty(lastUuid) || !_fs.DoesAvatarExist(lastUuid, currentUser))
            {
                _appconfigService.LastAvatarUuid = "";
                _currentRunningMode = RunningMode.FirstStart;
            }
            else
            {
                Version avatarVersion = _fs.GetAvatarVersion(_appconfigService.LastAvatarUuid
                    , currentUser);
                Version appVersion = _appconfigService.AppAvatarVersion;
                // An app avatar version of 2.1 against a stored 2.0 gives NeedsRecalculation.
                // Equal versions, a newer avatar or a null avatar version give
                // HasCalculatedFirstAvatar.
                if (null != avatarVersion && appVersion > avatarVersion)
                {
                    _currentRunningMode = RunningMode.NeedsRecalculation;
                }
                else
                {
                    _currentRunningMode = RunningMode.HasCalculatedFirstAvatar;
                }
            }
            return _currentRunningMode;
        }
    }
}
