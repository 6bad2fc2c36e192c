/*
 * Contract for background images and their avatar previews: load, save and check whether a preview
 * is cached, generate previews for an avatar, read a preview file as a bitmap and expose the
 * current preview.
 */
using System.Windows.Media.Imaging;

namespace ElraVio.Vcp.Services
{
    /// <summary>
    /// Interface for background service
    /// </summary>
    public interface IBackgroundService
    {
        void Clear();

        string Load(string background);

        bool IsPreviewCached(string background);

        void Save(string background, string preview);

        void GenerateAllPreviews(string avatarUuid);

        string EnsurePreviewGenerated(string bgPath, string avatarUuid);

        BitmapImage ReadPreview(string path);

        BitmapImage Preview { get; }
    }
}
