/*
 * Contract for the file storage the application relies on: saving captured images and raw bytes,
 * reading them back by uuid or path, locating avatar directories, files and versions per user,
 * saving and loading the settings JSON, listing background files, giving preview paths and
 * cleaning directories. Optional user parameters default to null. BackgroundFile pairs a
 * background file path with its preview path, and AvatarFiles groups the paths of a model's mesh,
 * texture and info files.
 */
using ElraVio.Vcp.NativeMethods;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElraVio.Vcp.Services
{
    public interface IFileSystemService
    {
        string UserName { get; }

        string SaveCameraCapture(ImageSource img);

        string SaveCameraCapture(System.Windows.Controls.Image img);

        string SaveRawBytesAsImage(byte[] src);

        BitmapImage ReadImageSource(string path);

        string GetImage(string uuid);

        string LoadFromDisk();

        System.Drawing.Point GetImageSize(string uuid);

        void RemoveImage(string imageUuid);

        string LoadFromPath(string path);

        bool DoesAvatarExist(string uuid, string user = null);

        Version GetAvatarVersion(string uuid, string user = null);

        string DirResourcesElraVio { get; }

        string DirResourcesCamPlugin { get; }

        string DirUpdates { get; }

        string DirUserData { get; }

        void SaveSettingsFile(string json);

        string LoadSettingsFile();

        List<BackgroundFile> GetBackgroundFiles();

        void CleanDirectory(string updatesFolder);

        string GetAvatarDirectory(string imageGuid, string user = null);

        AvatarFiles GetAvatarFiles(string uuid, string user = null);

        string GetPreviewPath(string bgPath, string avatarUuid);

        string GetInstallationDirectoryPath();
    }

    public struct BackgroundFile
    {
        public string FilePath;
        public string PreviewPath;
    }

    public struct AvatarFiles
    {
        public string ModelMesh;
        public string ModelTexture;
        public string ModelInfo;
    }
}
