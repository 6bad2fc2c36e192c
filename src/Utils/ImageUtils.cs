/*
 * Image helpers that turn a GDI+ Bitmap into a WPF BitmapImage, and any image Magick.NET can read,
 * from bytes or a file path, into a JPEG file.
 */
using System.Drawing;
using System.Windows.Media.Imaging;
using System.IO;
using System.Drawing.Imaging;
using ImageMagick;

namespace ElraVio.Vcp.Utils
{
    public static class ImageUtils
    {
        public static BitmapImage  BitmapToImageSource(this Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Bmp);
                // The stream is rewound after Save so BitmapImage reads from the first byte.
                memory.Position = 0;
                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                // OnLoad makes EndInit read the whole stream, so the image stays usable after the
                // using block disposes the stream.
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();

                return bitmapimage;
            }
        }
        public static void Convert(byte[] src, string outFile)
        {
            using (MagickImage image = new MagickImage(src))
            {
                // The output is JPEG whatever extension outFile has.
                image.Format = MagickFormat.Jpeg;

                image.Write(outFile);
            }
        }

        public static void Convert(string src, string outFile)
        {
            using (MagickImage image = new MagickImage(src))
            {
                image.Format = MagickFormat.Jpeg;

                image.Write(outFile);
            }
        }
    }
}
