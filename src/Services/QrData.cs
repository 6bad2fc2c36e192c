/*
 * Groups a QR bitmap with its two URLs and identifier.
 */
using System.Drawing;

namespace ElraVio.Vcp.Services
{
	public class QrData
	{
        public Bitmap QrImage;
		public string PollUrl;
		public string SelfieDetailsUrl;
		public string Uuid;
    }
}
