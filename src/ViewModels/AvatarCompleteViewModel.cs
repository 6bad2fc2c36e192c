/*
 * Lets the user pick a background for a freshly generated avatar and shows the avatar rendered on
 * it. The constructor fills ModelBackgrounds once from the file system service. OnNavigatedTo
 * stores the avatar uuid and directory in settings, then selects either the background saved in
 * settings or a random one. Each selection goes through SelectedBackgroundIdx, which saves the
 * chosen path to settings and renders a preview through IBackgroundService, reusing a cached one
 * when the service reports it. ContinueCommand passes the uuid and the selected preview on to
 * PluginManagementView; leaving the view clears the settings region, the background service and
 * the selection.
 */
using ElraVio.Vcp.Config;
using ElraVio.Vcp.Events;
using ElraVio.Vcp.Services;
using ElraVio.Vcp.Utils;
using ElraVio.Vcp.Views.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Lifetime;
using System.Windows.Media.Imaging;

namespace ElraVio.Vcp.ViewModels {

    /// <summary>
    /// One selectable background: an image path and a preview bitmap for display. Only the
    /// parameterless constructor sets IsDefault, giving an entry with an empty path.
    /// </summary>
    public class ModelBackground : BindableBase
    {
        public bool IsDefault { get; private set; }

        public string PathToImage;
        public string PathToPreview;
        private BitmapImage _previewImage;

        public ModelBackground()
        {
            IsDefault = true;
            PathToImage = "";
            PreviewImage = null;
        }

        public ModelBackground( string pathToImage , BitmapImage previewImage ) {
            PathToImage = pathToImage;
            PreviewImage = previewImage;
        }
        public BitmapImage PreviewImage {
            get => _previewImage;
            set {
                _previewImage = value;
                RaisePropertyChanged(nameof(PreviewImage));
            }
        }
    }

    public class AvatarCompleteViewModel : BindableBase, INavigationAware, INamed
    {
        private IFileSystemService _fs;

        #region HeaderText

        private string _headerText;

        public string HeaderText
        {
            get => _headerText;
            set 
            {
                _headerText = value;
                RaisePropertyChanged(nameof(HeaderText));
            }
        }

        #endregion

        #region AvatarPreiview
        private System.Windows.Media.ImageSource _image;
        private string _avatarUuid;
        private IRegionManager _regionManager;
        private readonly ISettingsService _settingsService;
        private readonly ILoggerService _loggerService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IDialogService _dialogService;
        private readonly IBackgroundService _backgroundService;
        private int _selectedBgIdx;
        public System.Windows.Media.ImageSource AvatarPreview { get => _image;
            set
            {
                _image = value;
                RaisePropertyChanged(nameof(AvatarPreview));
            } }
        #endregion

        public DelegateCommand RegenerateCommand { get; private set; }
        
        public DelegateCommand ContinueCommand { get; private set; }

        /// <summary>
        /// Every assignment, even of the same uuid, calls Clear on the background service.
        /// OnNavigatedTo sets this before selecting a background, so the preview lookup that
        /// follows comes after that call.
        /// </summary>
        private string AvatarUuid {
            get => _avatarUuid;
            set {
                _avatarUuid = value;
                _backgroundService.Clear();
            }
        }

        private System.Random rnd = new System.Random();
        public ObservableCollection<ModelBackground> _modelBackgrounds = new ObservableCollection<ModelBackground>();


        public AvatarCompleteViewModel(IFileSystemService fs, 
            ISettingsService settingsService,
            ICameraPluginService cameraPluginService,
            IRegionManager regionManager,
            ILoggerService loggerService,
            IAppConfigService appConfigService,
            IAnalyticsService analyticsService,
            IDialogService dialogService ,
            IBackgroundService backgroundService)
        {

            _fs = fs;
            _regionManager = regionManager;
            _settingsService = settingsService;
            _loggerService = loggerService;
            _analyticsService = analyticsService;
            _dialogService = dialogService;
            _backgroundService = backgroundService;
            
 
            RegenerateCommand = new DelegateCommand(GenerateAnotherAvatar);
            ContinueCommand = new DelegateCommand(GoToSettings);

            LoadBackgroundImages();
        }
    
        /// <summary>
        /// Falls back to default settings when none can be loaded, so the path is always saved. An
        /// empty path is what the setter passes for a default entry.
        /// </summary>
        private void SaveBackgroundImageToSettings(string imagePath)
        {
            var settings = _settingsService.LoadSettings();
            if (settings == null)
            {
                settings = _settingsService.GenerateDefault();
            }
            settings.background_file = imagePath;
            _settingsService.SaveSettings(settings);

            _analyticsService.TrackEventAsync(DisplayName , "Background Changed" , "");
        }

        /// <summary>
        /// Asks the background service for the preview of the selected background and hands it with
        /// the uuid to PluginManagementView. It indexes ModelBackgrounds with SelectedBackgroundIdx
        /// directly.
        /// </summary>
        private void GoToSettings() {            
            NavigationParameters param = new NavigationParameters();
            string preview = _backgroundService.Load(ModelBackgrounds[SelectedBackgroundIdx].PathToImage);
            param.Add("uuid", AvatarUuid);
            param.Add("preview", preview);
            _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri("PluginManagementView", UriKind.Relative), param);
        }

        private void GenerateAnotherAvatar() {
            _analyticsService.TrackEventAsync(DisplayName, "Generate Another Avatar", "");
            _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri("StartScreenView", UriKind.Relative));

        }

        public bool IsNavigationTarget(NavigationContext navigationContext) {
            return true;
        }

        /// <summary>
        /// Setting the index to -1 skips the save and the preview work in the setter, so leaving
        /// the view does not overwrite the saved background.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext) {
            _regionManager.Regions["SettingsRegion"].RemoveAll();
            _backgroundService.Clear();
            SelectedBackgroundIdx = -1;
        }

        /// <summary>
        /// Order matters: AvatarUuid is assigned before any SelectedBackgroundIdx assignment,
        /// because RegenerateBackground returns at once while the uuid is empty.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext) {
            _regionManager.RequestNavigate("SettingsRegion", new Uri("SettingsView", UriKind.Relative));
            _analyticsService.TrackNamedAsync(this);
            string title = navigationContext.Parameters["title"] as string;
            
            // Callers that pass no title, or an empty one, get the default header.
            if (string.IsNullOrEmpty(title)) {
                HeaderText = "Change background"; 
            } else {
                HeaderText = title;
            }
            AvatarUuid = navigationContext.Parameters["uuid"] as string;

            _fs.GetAvatarFiles(AvatarUuid , null);
            var settings = _settingsService.LoadSettings();
            if (settings == null)
            {
                settings = _settingsService.GenerateDefault();
            }
            // The avatar directory is written to settings on every visit, before the background
            // selection below saves settings again.
            settings.avatar_directory = _fs.GetAvatarDirectory(AvatarUuid , null);
            _settingsService.SaveSettings(settings);

            var bg = settings.background_file;

            // The saved background is matched by file name: for C:\bg\Beach.jpg the upper-cased
            // name BEACH.JPG is searched for in each entry's upper-cased path. A missing file, an
            // empty setting or no match falls through to a random pick.
            if ( File.Exists(bg) )
            {
                var bgModel= ModelBackgrounds.FirstOrDefault(b => b.PathToImage.ToUpper().Contains(Path.GetFileName(bg.ToUpper())));
                if(bgModel != null)
                {
                    int idx = ModelBackgrounds.IndexOf(bgModel);
                    if(idx >= 0)
                    {
                        SelectedBackgroundIdx = idx;
                        return;
                    }
                }
            }

            // Next(0, Count) gives an index from 0 to Count-1; with five backgrounds, one of 0 to
            // 4.
            SelectedBackgroundIdx = rnd.Next( 0, ModelBackgrounds.Count);

        }

        /// <summary>
        /// Runs once, from the constructor. Each entry uses the two-argument constructor, so none
        /// loaded here has IsDefault set.
        /// </summary>
        private void LoadBackgroundImages() {
            IEnumerable<BackgroundFile> files = _fs.GetBackgroundFiles();
            
            foreach (BackgroundFile f in files) {
                var bi = _fs.ReadImageSource(f.PreviewPath);
                ModelBackgrounds.Add(new ModelBackground(f.FilePath, bi));
            }
        }
        /// <summary>
        /// Any index above -1 saves the background to settings and re-renders the preview before
        /// the change notification; -1 only clears the selection.
        /// </summary>
        public int SelectedBackgroundIdx {
            get => _selectedBgIdx;
            set {
                _selectedBgIdx = value;
                if (_selectedBgIdx > -1)
                {
                    if(ModelBackgrounds[_selectedBgIdx].IsDefault)
                    {
                        SaveBackgroundImageToSettings("");
                    }
                    else
                    {
                        SaveBackgroundImageToSettings(ModelBackgrounds[_selectedBgIdx].PathToImage);
                    }
                    RegenerateBackground();
                }
                
                RaisePropertyChanged(nameof(SelectedBackgroundIdx));
            }
        }

        /// <summary>
        /// Uses the cached preview when the service reports one for this path, otherwise generates
        /// one for the current avatar, then reads the resulting file for display.
        /// </summary>
        private void RegenerateBackground() {
            if((string.IsNullOrEmpty(AvatarUuid))) {
                return;
            }
            var path = ModelBackgrounds[_selectedBgIdx].PathToImage;
            string previewPath;

            if ( _backgroundService.IsPreviewCached(path) ) {
                previewPath = _backgroundService.Load(path);
                _loggerService.Logger.Info("{0} will be loaded from cache", previewPath);
            } else {
                previewPath = _backgroundService.EnsurePreviewGenerated(path, AvatarUuid);
            }
            AvatarPreview = _backgroundService.ReadPreview(previewPath);
            RaisePropertyChanged(nameof(AvatarPreview));
        }

        public ObservableCollection<ModelBackground> ModelBackgrounds {
            get => _modelBackgrounds;
            set {
                _modelBackgrounds = value;
                RaisePropertyChanged(nameof(ModelBackgrounds));
            }
        }

        public string DisplayName => "Background selection" ;
    }
}
