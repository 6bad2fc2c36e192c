using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WPFMediaKit.DirectShow.Controls;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace ElraVio.Vcp.Services
{
    /// <summary>
    /// Interface for capture service. The capture service holds web camera and takes image from it.
    /// </summary>
    public interface ICaptureService
    {
        /// <summary>
        /// Returns object, so callers cast to the concrete device type.
        /// </summary>
        object GetVideoCaptureDevice(int selectedCameraIdx, bool chooseBestResolution);

        object GetVirtualDevice();

        void Stop();

        ImageSource Capture();

        /// <summary>
        /// These handlers are properties, not events, so assigning one replaces the previous
        /// handler.
        /// </summary>
        RoutedEventHandler MediaOpened { get; set; }

        RoutedEventHandler MediaClosed { get; set; }

        RoutedEventHandler MediaFailed { get; set; }

        int GetVideoInputDevicesNumber();
    }
}
