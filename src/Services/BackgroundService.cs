/*
 * Keeps a map from background image paths to the preview paths rendered for an avatar, and drives
 * preview rendering through an external Unity process. GenerateAllPreviews rebuilds the map from
 * the background files listed by the file system service and passes every pair to that program in
 * one batch run. EnsurePreviewGenerated checks one expected preview on disk and triggers that full
 * rebuild when it is missing. Save, Load and IsPreviewCached read and extend the same map.
 * ReadPreview loads an image into the Preview property, which sign-out resets to null.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Media.Imaging;
using ElraVio.Vcp.Events;
using Prism.Events;

namespace ElraVio.Vcp.Services
{
    public class BackgroundService: IBackgroundService
    {
        /// <summary>
        /// Maps background path to preview path. Save never overwrites a key; only
        /// GenerateAllPreviews replaces entries, by clearing and refilling the map.
        /// </summary>
        private readonly Dictionary<string, string> _data = new Dictionary<string, string>();
        private readonly IFileSystemService _fs;
	    private readonly ICameraPluginService _cameraPluginService;
	    private readonly ILoggerService _logger;
		    private readonly IEventAggregator _ea;
		    public void Save(string background, string preview)
		    
        {
            // The first preview recorded for a background wins, and a later Save with another
            // preview is ignored.
            if (!_data.ContainsKey(background))
            {
                _data.Add(background, preview);
            }
        }

        public bool IsPreviewCached(string background)
        {
            return _data.ContainsKey(background);
        }

        public void Clear()
        {
            _data.Clear();
        }

        public string Load(string background)
        {
            if (IsPreviewCached(background))
                return _data[background];

            // An uncached background gives an empty string, not null.
            return "";
        }

        public BackgroundService(IFileSystemService fs, ICameraPluginService cameraPluginService, ILoggerService logger, IEventAggregator ea)
        {
            _fs = fs;
	        _cameraPluginService = cameraPluginService;
	        _logger = logger;
	        _ea = ea;
            _ea.GetEvent<SignedOutEvent>().Subscribe(SignedOutHandler);
        }

        private void SignedOutHandler()
        {
            Preview = null;
        }

        private void GeneratePreviewWithUnityApp(string modelDirectory, Dictionary<string, string> backgroundWithPreviewDict)
        {
            var bgWithPrevString = string.Empty;
            foreach (var bgp in backgroundWithPreviewDict)
            {
                // Each pair appends ';background;preview', so backgrounds a and b with previews pa
                // and pb give ';a;pa;b;pb'.
                bgWithPrevString += string.Format(";{0};{1}", bgp.Key, bgp.Value);
            }
			    var previewLogFilepath = Path.Combine(_logger.DirLogs, "preview_generation.log");
	        // Model directory and pairs form one quoted argument; with directory d and one pair
	        // a/pa it is "d;;a;pa", the double semicolon coming from the pair string's leading
	        // one.
	        var args = string.Format("-batchMode -logFile \"{0}\" -generatePreview \"{1};{2}\"", previewLogFilepath, modelDirectory, bgWithPrevString);
	        // WaitForExit makes the call synchronous: the caller continues only after the external
	        // program has ended.
	        Process.Start("remote_face_unity.exe", args).WaitForExit();
		    }

        public void GenerateAllPreviews(string avatarUuid)
        {
            _logger.Logger.Trace("Starting to generate previews for avatar with uuid {0}", avatarUuid);
            _data.Clear();
            foreach (var backgroundFile in _fs.GetBackgroundFiles())
            {
                _data[backgroundFile.FilePath] = _fs.GetPreviewPath(backgroundFile.FilePath, avatarUuid);
            }

            GeneratePreviewWithUnityApp(_fs.GetAvatarDirectory(avatarUuid, null), _data);
            _logger.Logger.Trace("Generating previews done");
        }

		    public string EnsurePreviewGenerated(string bgPath, string avatarUuid)
		    {
			    // Only the expected path is computed; whether the file exists is checked next.
			    var previewPath = _fs.GetPreviewPath(bgPath, avatarUuid);
			    // NB! Since backgrounds directory doesnt have an automatic fs watcher anymore, we need to check each time if the expected preview is there, and if not, regenerate it.
			    if (!File.Exists(previewPath))
			    {
				    _logger.Logger.Info("There is no preview {0}. Regenerate all of them.", previewPath);
				    // One missing preview causes the previews of every background to be
				    // regenerated and the map to be rebuilt.
				    GenerateAllPreviews(avatarUuid);
			    }
			    // Runs on both branches, so the expected path is recorded and returned whether or
			    // not it was regenerated here.
			    Save(bgPath, previewPath);
			    return previewPath;
		    }

        public BitmapImage Preview { get; set; }
        /// <summary>
        /// Converts internal representation of preview to BitmapImage
        /// </summary>
        public BitmapImage ReadPreview(string path)
        {
            Preview = _fs.ReadImageSource(path);
            return Preview;
        }
    }
}
