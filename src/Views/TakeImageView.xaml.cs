/*
 * Camera preview view that cycles through video input devices and passes captured frames to its
 * view model. The pattern overlay is shown on MediaOpened, collapsed on MediaClosed or
 * MediaFailed, and hidden on camera switch or enable change. The capture device is rebuilt when
 * the view model raises a change for CameraCaptureVisibility and on each switch, but only while
 * that property is Visible.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ElraVio.Vcp.Config;
using ElraVio.Vcp.Events;
using ElraVio.Vcp.Services;
using ElraVio.Vcp.Utils;
using ElraVio.Vcp.ViewModels;
using DirectShowLib;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace ElraVio.Vcp.Views
{
    /// <summary>
    /// Interaction logic for TakeImageView.xaml
    /// </summary>
    public partial class TakeImageView : System.Windows.Controls.UserControl
    {
		private readonly ILoggerService _logger;
		private readonly IDialogService _dialogService;
		private readonly ICaptureService _captureService;

		/// <summary>
		/// Read once at construction, so devices attached later are not counted.
		/// </summary>
		private int _totalCameras;
		/// <summary>
		/// Starts at 0, so the first switch moves to index 1.
		/// </summary>
		private int _selectedCameraIdx;

		public TakeImageView(ILoggerService logger, IDialogService dialogService, ICaptureService captureService)
        {		
            InitializeComponent();

			(DataContext as TakeImageViewModel).PropertyChanged += OnPropertyChanged;
			_logger = logger;
			_dialogService = dialogService;

			_captureService = captureService;

			_captureService.MediaOpened += OnMediaOpened;
			_captureService.MediaClosed += OnMediaClosed;
			// A failure is handled like a close and collapses the overlay.
			_captureService.MediaFailed += OnMediaClosed;

			_totalCameras = _captureService.GetVideoInputDevicesNumber();

			// Any enable or disable hides the overlay until media opens again.
			IsEnabledChanged += (o, e) =>
			{
				patternImg.Visibility = Visibility.Hidden;
			};
		}

		private void OnMediaClosed(object sender, RoutedEventArgs e)
		{
			// Dispatcher.Invoke runs the change on the UI thread whatever thread raises the event.
			this.Dispatcher.Invoke(() => { patternImg.Visibility = Visibility.Collapsed; });
		}

		private void OnMediaOpened(object sender, RoutedEventArgs e)
		{
			this.Dispatcher.Invoke(() => { patternImg.Visibility = Visibility.Visible; });
		}

		private void NextCam()
		{
			// Avoids a modulo by zero when no camera was found.
			if (_totalCameras == 0) return;
			
			// Example: with 3 cameras, index 2 wraps to 0.
			_selectedCameraIdx = (++_selectedCameraIdx) % _totalCameras;

			try
			{
				InitCam();
			}
			catch (Exception e)
			{
				var msg = "Selected camera cannot be used for image capturing. Please, select another camera.";
				// Modal notification; the error is then logged with the exception message.
				_dialogService.ShowDialog("NotificationDialog",
						new DialogParameters($"message={msg}"), r => { });

				_logger.Logger.Error("Error during cam switch: {err}", e.Message);

			}
		}


		private void InitCam()
		{
			
			// While the capture area is hidden only the index changes; the device is created on
			// the next visibility change.
			if ((DataContext as TakeImageViewModel).CameraCaptureVisibility == Visibility.Visible)
			{
				camCaptureLocation.Content = _captureService.GetVideoCaptureDevice(_selectedCameraIdx, true);
			}
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Compared by string, so it must match the view model's property name exactly.
			if (e.PropertyName == "CameraCaptureVisibility")
			{
				InitCam();
			}
		}

		private void CaptureImageClick(object sender, RoutedEventArgs e)
		{
			(DataContext as TakeImageViewModel).CaptureImage(_captureService.Capture());
		}

		private void SwitchCam(object sender, RoutedEventArgs e)
		{
			// Hidden until OnMediaOpened shows it for the new camera.
			patternImg.Visibility = Visibility.Hidden;
			NextCam();
		}
	}
}
