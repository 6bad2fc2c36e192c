/*
 * Resolves and creates the application's folder layout, and stores images, avatars, previews and
 * settings inside it. Shared data lives under the common application data folder. Per-user data
 * lives in a subfolder named from the signed-in user, which the sign-in and sign-out events set
 * and clear. Most folder properties create their folder on access through EnsureExists. Images are
 * saved under new GUIDs in the user's img folder, and that GUID is what later calls use to find
 * the image, its avatar folder and the avatar's previews. Construction also syncs the bundled
 * background images into the shared backgrounds folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Prism.Services.Dialogs;
using QRCoder;
using ElraVio.Vcp.Events;
using ElraVio.Vcp.Utils;
using ElraVio.Vcp.Properties;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace ElraVio.Vcp.Services
{
    public class FileSystemService : IFileSystemService
    {
	    /// <summary>
	    /// Open dialog filter: the first pair lists the image extensions, and the second allows any
	    /// file.
	    /// </summary>
	    private const string fsSearchPattern = "Image Files (*.PNG;*.BMP;*.JPG;*.GIF;*.WEBP;*.HEIC)|*.PNG;*.BMP;*.JPG;*.GIF;*.WEBP;*.HEIC|All files (*.*)|*.*";
        private readonly ILoggerService _logger;
        private readonly IDialogService _dialogService;
        private string _userName;
        private readonly IEventAggregator _ea;

        /// <summary>
        /// Mirrors the bundled Media\Backgrounds folder and its Previews subfolder into
        /// DirBackgrounds and DirBackgroundPreviews. Files whose names are absent from the source
        /// are deleted and missing ones are copied. A file that already exists under the same name
        /// is kept, not overwritten.
        /// </summary>
        public void CopyBackgroundFiles()
        {
            _logger.Logger.Info("Copying background files");
            var destDir = DirBackgrounds;
            var srcDir = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Media\\Backgrounds");
            var src = Directory.GetFiles(srcDir).Select(f => Path.GetFileName(f)).ToList();

            // Only files are compared, so the previews subfolder inside DirBackgrounds is left in
            // place.
            foreach (var f in Directory.GetFiles(destDir))
            {
                if (src.Contains(Path.GetFileName(f)) == false)
                {
                    File.Delete(f);
                }
            }
            foreach (var f in Directory.GetFiles(srcDir))
            {
                var fname = Path.GetFileName(f);
                var dest = Path.Combine(destDir, fname);

                if (File.Exists(dest) == false)
                {
                    File.Copy(f, dest);
                }
            }

            // The same sync for previews, with Media\Backgrounds\Previews under the executable's
            // folder as the source.
            destDir = DirBackgroundPreviews;
            srcDir = Path.Combine(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Media\\Backgrounds"), "Previews");
            src = Directory.GetFiles(srcDir).Select(f => Path.GetFileName(f)).ToList();

            foreach (var f in Directory.GetFiles(destDir))
            {
                if (src.Contains(Path.GetFileName(f)) == false)
                {
                    File.Delete(f);
                }
            }
            foreach (var f in Directory.GetFiles(srcDir))
            {
                var fname = Path.GetFileName(f);
                var dest = Path.Combine(destDir, fname);

                if (File.Exists(dest) == false)
                {
                    File.Copy(f, dest);
                }
            }
            _logger.Logger.Info("Copying background files: done");
        }
        /// <summary>
        /// Pairs each background with the file 'preview_' plus its name in the previews folder, and
        /// falls back to the background itself when that file is absent. Only files directly in
        /// DirBackgrounds are listed, so the previews subfolder is not.
        /// </summary>
        public List<BackgroundFile> GetBackgroundFiles()
        {
            var previewsDir = DirBackgroundPreviews;
            var backgroundFiles = new List<BackgroundFile>();
		        foreach (var bgFileFullPath in Directory.EnumerateFiles(DirBackgrounds))
            {
				        var backgroundPreviewFileName = string.Format("preview_{0}", Path.GetFileName(bgFileFullPath));
                var backgroundPreviewPath = Path.Combine(previewsDir, backgroundPreviewFileName);
                if (File.Exists(backgroundPreviewPath))
                {
                    backgroundFiles.Add(new BackgroundFile() { FilePath = bgFileFullPath, PreviewPath = backgroundPreviewPath });
                }
                else
                {
                    backgroundFiles.Add(new BackgroundFile() { FilePath = bgFileFullPath, PreviewPath = bgFileFullPath });
                }
            }

            return backgroundFiles;
        }

        public FileSystemService(ILoggerService logger, IDialogService dialogService, IEventAggregator eventAggregator)
        {
            _logger = logger;
            _logger.Logger.Info("Creating FileSystemService");
            _dialogService = dialogService;
            _ea = eventAggregator;
            _ea.GetEvent<SignedInEvent>().Subscribe(UserSignedIn);
            _ea.GetEvent<SignedOutEvent>().Subscribe(UserSignedOut);

            // Runs during construction, so creating this service touches the disk and throws if
            // the bundled background folders are missing.
            CopyBackgroundFiles();
        }

        /// <summary>
        /// Null until a SignedInEvent arrives, and null again after SignedOutEvent.
        /// </summary>
        public string UserName
        {
            get { return _userName; }
        }

        private void UserSignedOut()
        {
            _userName = null;
        }

        private void UserSignedIn(string user)
        {
            _userName = GenerateUserName(user);
        }

        private string GenerateUserName(string user)
        {
            // Every invalid file name character becomes an underscore; 'a/b' becomes 'a_b', and
            // two invalid characters in a row give two underscores.
            return string.Join("_", user.Split(Path.GetInvalidFileNameChars()));
        }

        private string GetPathToUserData(string user)
        {
            // Throws when no user name is given or signed in, so every per-user path fails before
            // sign-in.
            if (string.IsNullOrWhiteSpace(user))
            {
                throw new Exception("Cannot access user directory for unknown user.");
            }
            // The name is sanitized again here. For an already sanitized name this changes
            // nothing, so callers may pass either form.
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "pelvatra", Resources.AppName, GenerateUserName(user));
            return EnsureExists(path);
        }

        /// <summary>
        /// Get path to directory with user avatars, videos and photos
        /// </summary>
        public string DirUserData
        {
            // Uses the stored sanitized name and creates the folder on access if it does not
            // exist.
            get { return GetPathToUserData(_userName); }
        }

        /// <summary>
        /// Get path to directory with elraVio resources
        /// </summary>
        public string DirResourcesElraVio
        {
            // Resource paths are only combined, never created.
            get {  return Path.Combine(DirExe, "resources", "elravio_resources"); }
        }

        private string DirExe
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            }
        }
	      public string DirResourcesCamPlugin
        {
            get { return Path.Combine(DirExe, "resources", "remote_face_app_resources"); }
        }
        public string DirAppData
        {
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "pelvatra", Resources.AppName);
                return EnsureExists(path);
            }
        }

        public string DirBackgrounds
        {
            get
            {
                var path = Path.Combine(DirAppData, "backgrounds");
                return EnsureExists(path);
            }
        }

        public string DirBackgroundPreviews
        {
            get
            {
                var path = Path.Combine(DirBackgrounds, "previews");
                return EnsureExists(path);
            }
        }

        /// <summary>
        /// Returns the same path after creating the folder if needed, so property getters can
        /// return it in one expression.
        /// </summary>
        private string EnsureExists(string path)
        {
            if (!Directory.Exists(path))
            {
                _logger.Logger.Info("Create directory {dir}", path);
                Directory.CreateDirectory(path);
            }

            return path;
        }

        private string DirImages
        {
            get
            {
                var path = Path.Combine(DirUserData, "img");
                return EnsureExists(path);
            }
        }

        /// <summary>
        /// Get path to image with given unique identifier
        /// </summary>
        /// <param name="uuid">Identifier of the image</param>
        /// <returns></returns>
        public string GetImage(string uuid)
        {
            _logger.Logger.Info("Getting image {uuid}", uuid);
            // Most images are stored as '{uuid}.jpg', so that name is tried first.
            var path = Path.Combine(DirImages, $"{uuid}.jpg");
            if (File.Exists(path))
            {
                return path;
            }
            // new capture has no extension if the capture device can not output JpegBitmapEncoder
            var files = Directory.GetFiles(DirImages);
            // The fallback returns the first file whose full path contains the identifier, or null
            // when none does.
            string filepath = files.FirstOrDefault(i => i.Contains(uuid));

            return filepath;
        }

        /// <summary>
        /// Save captured image to file
        /// </summary>
        public string SaveCameraCapture(ImageSource img)
        {
            // Only the new identifier is returned, and GetImage finds the file again from it.
            var uuid = Guid.NewGuid().ToString();
            var path = Path.Combine(DirImages, $"{uuid}.jpg");
            _logger.Logger.Info("Save camera capture: {uuid} {filepath}", uuid, path);

            using (var memory = new MemoryStream())
            {
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                // img must be a BitmapSource, since the 'as' cast gives null for anything else.
                encoder.Frames.Add(BitmapFrame.Create(img as BitmapSource));
                encoder.Save(memory);

                using (var finalBitmap = new Bitmap(memory))
                {
                    // The image is mirrored horizontally before it is written.
                    finalBitmap.RotateFlip(RotateFlipType.RotateNoneFlipX);
                    finalBitmap.Save(path);
                }
            }

            return uuid;
        }

        /// <summary>
        /// Get path to project directory by image identifier
        /// </summary>
        /// <param name="imageGuid">Identifier of the source image</param>
        /// <param name="user">Name of the user or null for the use of currently logged in user</param>
        /// <returns></returns>
        public string GetAvatarDirectory(string imageGuid, string user)
        {
	        string dirAvatars;
	        // A null user means the signed-in user, and DirUserData throws when nobody is signed
	        // in.
	        if (user == null)
		        dirAvatars = Path.Combine(DirUserData, "avatars");
	        else
		        dirAvatars = Path.Combine(GetPathToUserData(user), "avatars");
	        // Both the avatars folder and the per-image folder are created if missing, so the
	        // returned folder exists.
	        var path = Path.Combine(EnsureExists(dirAvatars), imageGuid);
            return EnsureExists(path);
        }

        /// <summary>
        /// Open file explorer
        /// </summary>
        /// <returns></returns>
        public string LoadFromDisk()
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = fsSearchPattern
            };
            // A cancelled dialog returns an empty string, the same value LoadFromPath gives for a
            // missing file.
            if (dialog.ShowDialog() == true)
            {
                return LoadFromPath(dialog.FileName);
            }

            return "";
        }

        public System.Drawing.Point GetImageSize(string uuid)
        {
            // -1 marks an unknown size and stays when the file is missing or cannot be read,
            // giving (-1,-1).
            var w = -1;
            var h = -1;
            var path = this.GetImage(uuid);
            try
            {
                if (File.Exists(path))
                {
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // With validation turned off, FromStream reads the dimensions without
                        // checking the full image data.
                        using (var img = System.Drawing.Image.FromStream(stream, false, false))
                        {
                            h = img.Height;
                            w = img.Width;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.Logger.Error(exc, "Unable to get image size");
            }
            return new System.Drawing.Point(w,h);
        }

        /// <summary>
        /// Convert and copy source image to the working directory and return its unique identifier
        /// </summary>
        /// <param name="filename">Path to source image</param>
        /// <returns></returns>
        public string LoadFromPath(string filename)
        {
            if (File.Exists(filename))
            {
                var ext = Path.GetExtension(filename);
                var imageUuid = Guid.NewGuid().ToString();
                const string JPG_EXTENSION = ".jpg";
                var newFilename = $"{imageUuid}{JPG_EXTENSION}";
                var path = Path.Combine(DirImages, newFilename);

                // Only a .jpg extension, in any letter case, is copied directly; .jpeg and every
                // other format go through ImageUtils.Convert.
                if (ext.ToUpper() == ".JPG")
                {
                    File.Copy(filename, path);
                }
                else
                {
                    ImageUtils.Convert(filename, path);
                }

                return imageUuid;
            }

            return "";
        }


        /// <summary>
        /// Get detailed info regarding avatar files
        /// </summary>
        /// <param name="uuid">Image identifier for the given avatar</param>
        /// <param name="user">Name of the user or null for the use of currently logged in user</param>
        public AvatarFiles GetAvatarFiles(string uuid, string user)
        {
	        string dir = GetAvatarDirectory(uuid, user);
	        _logger.Logger.Info("Getting avatar files from {dir}", dir);
			// Only the expected paths are built and the files are not checked, although
			// GetAvatarDirectory creates the avatar folder.
			var avatarFiles = new AvatarFiles
            {
                ModelMesh = Path.Combine(dir, "model.ply"),
                ModelTexture = Path.Combine(dir, "model.jpg"),
                ModelInfo = Path.Combine(dir, "model.json")
            };
			_logger.Logger.Info("Avatar files: {dct}", new Dictionary<string, string> {
				        { "ModelMesh", avatarFiles.ModelMesh },
				        { "ModelTexture", avatarFiles.ModelTexture },
				        { "ModelInfo",avatarFiles.ModelInfo }
					});
			return avatarFiles;
        }

	    public string GetPreviewPath(string bgPath, string avatarUuid)
	    {
		    // Note that this cannot 'find' a preview, only returns the expected filepath
		    var avatarDir = GetAvatarDirectory(avatarUuid,null);
		    // The background's extension is dropped and '.jpg' used, so 'beach.png' gives
		    // 'preview_beach.jpg' in the avatar folder.
		    var expPrevPath = string.Format("preview_{0}.jpg", Path.GetFileNameWithoutExtension(bgPath));
		    return Path.Combine(avatarDir, expPrevPath);
	    }

	    /// <summary>
        /// Check whether there are all necessary files for the given avatar
        /// </summary>
        /// <param name="uuid">Image identifier</param>
        /// <param name="user">Name of the user or null for the use of currently logged in user</param>
        /// <returns></returns>
        public bool DoesAvatarExist(string uuid, string user)
        {
            if (string.IsNullOrEmpty(uuid))
            {
                return false;
            }
            var avatarFiles = GetAvatarFiles(uuid, user);
            // model.json is not required here; GetAvatarVersion reads it separately.
            return File.Exists(avatarFiles.ModelMesh) && File.Exists(avatarFiles.ModelTexture);
        }

        /// <summary>
        /// Get version of locally processed avatar 
        /// </summary>
        /// <param name="uuid">Image identifier</param>
        /// <param name="user">Name of the user or null for currently logged in user</param>
        /// <returns></returns>
        public Version GetAvatarVersion(string uuid, string user = null)
        {
            if (string.IsNullOrEmpty(uuid))
            {
                return null;
            }

            var avatarFiles = GetAvatarFiles(uuid, user);
            if (!File.Exists(avatarFiles.ModelInfo))
            {
                return null;
            }

            var jsonData = File.ReadAllText(avatarFiles.ModelInfo);
            var parsedJson = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonData);

			// The info file must be a flat JSON object of strings; a missing 'avatar_version' key
			// throws KeyNotFoundException, and the value must parse as a Version such as '1.2'.
			var avatarVer = parsedJson["avatar_version"];
			_logger.Logger.Info("Avatar {0} version {1}", uuid, avatarVer);
			return new Version(avatarVer);
        }

        public void SaveSettingsFile(string json)
        {
            // Settings live in the shared app data folder, not per user.
            var path = Path.Combine(DirAppData, "remote_face_settings.cfg");
            File.WriteAllText(path, json);
        }

        public string LoadSettingsFile()
        {
            var path = Path.Combine(DirAppData, "remote_face_settings.cfg");
            if (File.Exists(path))
            {
                return File.ReadAllText(path);
            }

            return "";
        }

        public string SaveRawBytesAsImage(byte[] src)
        {
            var uuid = Guid.NewGuid().ToString();
            // The name always ends in .jpg, matching the name GetImage tries first.
            var path = Path.Combine(DirImages, $"{uuid}.jpg");

			_logger.Logger.Info("Save raw bytes as image: {uuid} {filepath}", uuid, path);

			ImageUtils.Convert(src, path);

            return uuid;
        }

        public string SaveCameraCapture(System.Windows.Controls.Image img)
        {
            var uuid = Guid.NewGuid().ToString();
            var path = Path.Combine(DirImages, $"{uuid}.jpg");

            _logger.Logger.Info("Save camera capture: {uuid} {filepath}", uuid, path);

            // The Image control itself is rendered at 96 DPI, sized from its source's Width and
            // Height.
            var rtb = new RenderTargetBitmap((int)img.Source.Width, (int)img.Source.Height, 96, 96, PixelFormats.Default);
            rtb.Render(img);
            
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(rtb));
                  
            using (var stream = new FileStream(path, FileMode.Create)) 
            {
                encoder.Save(stream);
                stream.Flush();
                stream.Close();
            }
            
           return uuid;
        }

        /// <summary>
        /// Convert internal image presentation to WPF representation
        /// </summary>
        public BitmapImage ReadImageSource(string path)
        {
            BitmapImage bitmap = null;
            // A null path gives a null bitmap.
            if (path != null)
            {
                bitmap = new BitmapImage();
                using (var stream = File.OpenRead(path))
                {
                    bitmap.BeginInit();
                    // OnLoad reads the whole image during EndInit, so the using block can close
                    // the stream without breaking the bitmap.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = stream;
                    bitmap.EndInit();
                }
            }

            return bitmap;
        }

        public void RemoveImage(string imageUuid)
        {
            // Lookup goes through GetImage, so a file found by the identifier fallback is deleted
            // too. Nothing happens when no file is found.
            var path = GetImage(imageUuid);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

	    public string DirUpdates
	    {
		    get
		    {
			    var path = Path.Combine(DirAppData, "updates");
			    return EnsureExists(path);
		    }
	    }

        /// <summary>
        /// Empties the folder but keeps it, and ignores a folder that does not exist.
        /// </summary>
        public void CleanDirectory(string dirPath)
        {
            if (!Directory.Exists(dirPath))
            {
                return;
            }

            DirectoryInfo directory = new DirectoryInfo(dirPath);
            foreach (FileInfo file in directory.GetFiles())
            {
                file.Delete();
            }
            foreach (DirectoryInfo subDirectory in directory.GetDirectories())
            {
                subDirectory.Delete(true);
            }
        }

	    public string GetInstallationDirectoryPath()
	    {
		    return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}
