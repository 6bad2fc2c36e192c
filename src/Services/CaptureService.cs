/*
 * Manages one WPFMediaKit VideoCaptureElement for a chosen DirectShow video input and takes
 * snapshots from it. GetVideoCaptureDevice stops any previous element and builds a new one for the
 * device at the given index. It can also pick a resolution from the capture pin's media types, and
 * it forwards the element's opened, closed and failed events to the settable handler properties.
 * GetVirtualDevice finds the virtual camera by name and opens it the same way. Capture copies the
 * current frame of the element created last, so GetVideoCaptureDevice must have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DirectShowLib;
using WPFMediaKit.DirectShow.Controls;


namespace ElraVio.Vcp.Services
{
	public class CaptureService : ICaptureService
	{
		private readonly ILoggerService _logger;
	    private readonly ICameraPluginService _cameraPluginService;
		/// <summary>
		/// Only the latest element is kept. Stop and Capture act on it, and each
		/// GetVideoCaptureDevice call replaces it.
		/// </summary>
		private VideoCaptureElement cameraCaptureElement;

        public CaptureService(ILoggerService logger, ICameraPluginService cameraPluginService)
		{
			_logger = logger;
		    _cameraPluginService = cameraPluginService;
		}

		public void Stop()
		{
            cameraCaptureElement?.Stop();
		}

	    public object GetVirtualDevice()
	    {
			// The virtual camera has to be the last one in the list
		    var numNormalCameras =
			    MultimediaUtil.VideoInputDevices.TakeWhile(d => !d.Name.Contains(_cameraPluginService.GetVirtualCameraName())).Count();
		    // The count is the index of the first device whose name contains the virtual camera
		    // name; for A, B and then the virtual camera it is 2. With no match the count equals
		    // the device total, and the exception is thrown.
		    if (numNormalCameras >= GetVideoInputDevicesNumber())
			    throw new Exception("Unable to find device");
		    return GetVideoCaptureDevice(numNormalCameras, false);
	    }

		public object GetVideoCaptureDevice(int selectedCameraIdx, bool chooseBestResolution)
		{
            // The earlier element is stopped before the field points to the new one.
            cameraCaptureElement?.Stop();

			cameraCaptureElement = new VideoCaptureElement();
			// Properties are set between BeginInit and EndInit so the element applies them
			// together when initialization ends.
			cameraCaptureElement.BeginInit();
			cameraCaptureElement.VideoCaptureDevice = MultimediaUtil.VideoInputDevices[selectedCameraIdx];
            _logger.Logger.Info("Camera {cam}", cameraCaptureElement.VideoCaptureDevice.Name);

			if (chooseBestResolution)
			{
				var resolutions = GetAllAvailableResolution(cameraCaptureElement.VideoCaptureDevice);

				foreach (Point res in resolutions)
				{
					_logger.Logger.Info("Resoultion: {x} {y}", res.X, res.Y);
				}

				//for now webcam cannot be 4000+ since the capturel will fial.. this may change in the future  
				//we need find another method to sort all availables
				var bestResolution = resolutions.Where(cr => cr.X <= 2000).OrderByDescending(r => r.X).FirstOrDefault();
				// Widths above 2000 are dropped and the widest remaining one wins, so 640, 1920
				// and 3840 give 1920. If none is left, FirstOrDefault yields (0,0) and the desired
				// size becomes 0 by 0.
				_logger.Logger.Info("Resoultion chosen: {x} {y}", bestResolution.X, bestResolution.Y);
				cameraCaptureElement.DesiredPixelHeight = (int)bestResolution.Y;
				cameraCaptureElement.DesiredPixelWidth = (int)bestResolution.X;
			}

			cameraCaptureElement.Visibility = Visibility.Visible;

			//Events
			cameraCaptureElement.MediaOpened += CameraCaptureElement_MediaOpened;
			cameraCaptureElement.MediaClosed += CameraCaptureElement_MediaClosed;
			cameraCaptureElement.MediaFailed += CameraCaptureElement_MediaFailed;

			cameraCaptureElement.EndInit();

			return cameraCaptureElement;
		}

		private void CameraCaptureElement_MediaFailed(object sender, WPFMediaKit.DirectShow.MediaPlayers.MediaFailedEventArgs e)
		{
			// Failure details are not passed on: subscribers receive null event arguments.
			this.MediaFailed?.Invoke(sender, null);
		}

		private void CameraCaptureElement_MediaClosed(object sender, RoutedEventArgs e)
		{
			this.MediaClosed?.Invoke(sender, e);
		}

		/// <summary>
		/// The caller assigns these handlers; a null property means that event is simply not
		/// forwarded.
		/// </summary>
		public RoutedEventHandler MediaOpened { get; set; }
		public RoutedEventHandler MediaClosed { get; set; }
		public RoutedEventHandler MediaFailed { get; set; }

		private void CameraCaptureElement_MediaOpened(object sender, RoutedEventArgs e)
		{
			this.MediaOpened?.Invoke(sender, e);
		}

		private System.Collections.Generic.List<Point> GetAllAvailableResolution(DsDevice vidDev)
		{
			try
			{
				// A format whose bit count is higher than any seen so far clears the list, and
				// every valid format is then added. The result holds the format that set the last
				// maximum plus all later ones; 16-bit 640x480, 24-bit 1280x720, 16-bit 320x240
				// gives 1280x720 and 320x240.
				var maxExtent = 0;
				var maxExtentBitCount = 0;
                IBaseFilter sourceFilter = null;
                var graph = new FilterGraph();

                IFilterGraph2 filterGraph = (IFilterGraph2)graph;
                filterGraph.AddSourceFilterForMoniker(vidDev.Mon, null, vidDev.Name, out sourceFilter);

                //get pin
                IPin CapturePin = DsFindPin.ByCategory(sourceFilter, PinCategory.Capture, 0);
                List<Point> resolutions = new List<Point>();
                var v = new VideoInfoHeader();

                if (CapturePin == null)
                {
                    throw new Exception("Cannot get pins for device");
                }

                CapturePin.EnumMediaTypes(out var mediaTypeEnum);
                AMMediaType[] mediaTypes = new AMMediaType[1];
                // Media types are fetched one per Next call into a one-element array, and the loop
                // runs while that slot holds a value.
                mediaTypeEnum.Next(1, mediaTypes, IntPtr.Zero);

                while (mediaTypes[0] != null)
                {
                    // The format block is read as a VideoInfoHeader, and entries with zero header
                    // size or zero bit count are skipped.
                    Marshal.PtrToStructure(mediaTypes[0].formatPtr, v);
                    if (v.BmiHeader.Size != 0 && v.BmiHeader.BitCount != 0)
                    {
					    if (v.BmiHeader.BitCount > maxExtentBitCount)
						    {
							    // We found a new maximum, throw away the smaller*s
							    resolutions.Clear();
							    maxExtent = 0;
							    maxExtentBitCount = v.BmiHeader.BitCount;
						    }
						    resolutions.Add(new Point(v.BmiHeader.Width, v.BmiHeader.Height));
						    if (v.BmiHeader.Width > maxExtent || v.BmiHeader.Height > maxExtent)
						    {
							    maxExtent = Math.Max(v.BmiHeader.Width, v.BmiHeader.Height);
						    }
                    }
                    mediaTypeEnum.Next(1, mediaTypes, IntPtr.Zero);
                }

                return resolutions;
            }
            catch(Exception exc)
            {
              // The exception is logged and rethrown, so GetVideoCaptureDevice's caller still sees
              // the failure.
              _logger.Logger.Info("Exception: {ex}", exc.Message);
              throw;
            }
		}

		public ImageSource Capture()
		{
            // Requires an element from GetVideoCaptureDevice; the field is used without a null
            // check.
            var bmp = cameraCaptureElement.CloneSingleFrameD3DImage();

            var w = bmp.PixelWidth;
            var h = bmp.PixelHeight;
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawImage(bmp, new Rect(0, 0, w, h));
            }

            // The frame is redrawn at its own pixel size into a 96 DPI Pbgra32 RenderTargetBitmap,
            // so the result is a plain bitmap rather than the cloned frame object.
            RenderTargetBitmap resizedImage = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
            resizedImage.Render(drawingVisual);

			return BitmapFrame.Create(resizedImage);
		}

		public int GetVideoInputDevicesNumber()
		{
			return MultimediaUtil.VideoInputDevices.Length;
		}
	}
}
