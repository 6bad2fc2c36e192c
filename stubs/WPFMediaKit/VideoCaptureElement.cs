// Stand-in for WPFMediaKit (a camera device control, not served by the registry): the device list holds a
// stand-in webcam and the virtual camera; the element shows plain frames of the desired size.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DirectShowLib;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace WPFMediaKit.DirectShow.MediaPlayers
{
    public class MediaFailedEventArgs : EventArgs
    {
    }
}

namespace WPFMediaKit.DirectShow.Controls
{
    public static class MultimediaUtil
    {
        public static DsDevice[] VideoInputDevices { get; } =
        {
            new DsDevice("Stand-in Webcam", @"@device:stand-in:webcam"),
            new DsDevice("RemoteFace Camera", @"@device:stand-in:remote-face-camera")
        };
    }

    public class VideoCaptureElement : Image
    {
        public DsDevice VideoCaptureDevice { get; set; }

        public int DesiredPixelWidth { get; set; }

        public int DesiredPixelHeight { get; set; }

        public event RoutedEventHandler MediaOpened;

        public event RoutedEventHandler MediaClosed;

#pragma warning disable CS0067 // the stand-in device does not fail
        public event EventHandler<MediaFailedEventArgs> MediaFailed;
#pragma warning restore CS0067

        public override void EndInit()
        {
            base.EndInit();
            Source = CloneSingleFrameD3DImage();
            MediaOpened?.Invoke(this, new RoutedEventArgs());
        }

        public void Stop()
        {
            Source = null;
            MediaClosed?.Invoke(this, new RoutedEventArgs());
        }

        /// <summary>A grey frame of the desired size (640x480 when none is set).</summary>
        public BitmapSource CloneSingleFrameD3DImage()
        {
            var width = DesiredPixelWidth > 0 ? DesiredPixelWidth : 640;
            var height = DesiredPixelHeight > 0 ? DesiredPixelHeight : 480;
            var pixels = new byte[width * height * 4];
            for (var i = 0; i < pixels.Length; i++)
            {
                pixels[i] = 128;
            }
            return BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgr32, null, pixels, width * 4);
        }
    }
}
