/*
 * Toggles between the static avatar image and a live virtual-camera preview with one button.
 * TestAnimationClick picks RunClick or StopClick from _animationStarted, then recomputes the flag
 * from the preview's visibility. A failed camera start reverts to the image, so the flag stays
 * false. Five clicks on the image reveal a debug recording checkbox.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElraVio.Vcp.Services;
using Prism.Services.Dialogs;

namespace ElraVio.Vcp.Views
{
    /// <summary>
    /// Interaction logic for PluginManagementView.xaml
    /// </summary>
    public partial class PluginManagementView : UserControl
    {
        private readonly ICaptureService _captureService = null;
        private readonly ILoggerService _loggerService = null;
        private readonly IDialogService _dialogService = null;
        private bool _animationStarted = false;
        private int _clickCounter = 0;

        public PluginManagementView(ICaptureService captureService, IDialogService dialogService, ILoggerService logger)
        {
            InitializeComponent();
            this._captureService = captureService;
            _dialogService = dialogService;
            _loggerService = logger;
            // Each time the view loads, it starts in image mode.
            Loaded += PluginManagementView_Loaded;
        }

        
        private void PluginManagementView_Loaded(object sender, RoutedEventArgs e)
        {
            ShowImage();
        }


        private void StopClick(object sender, RoutedEventArgs e)
        {
            ShowImage();

            // The UI switches back to the image before capture stops.
            _captureService.Stop();
        }

        private void ShowImage()
        {
            AvatarImagePreview.Visibility = Visibility.Visible;
            AvatarCamPreview.Visibility = Visibility.Hidden;
            TestAnimationButton.Content = "Test animation";
        }

        private void ShowVideo()
        {
            AvatarImagePreview.Visibility = Visibility.Hidden;
            AvatarCamPreview.Visibility = Visibility.Visible;
            camCaptureLocation.Visibility = Visibility.Visible;
            TestAnimationButton.Content = "Stop";
        }

        private void TestAnimationClick(object sender, RoutedEventArgs e)
        {
            if (_animationStarted)
            {
                StopClick(sender, e);
            }
            else
            {
                RunClick(sender, e);
            }

            // After a run that throws, ShowImage hides the preview, so this evaluates false and
            // the next click tries to run again.
            _animationStarted = AvatarCamPreview.Visibility == Visibility.Visible;
        }

        private void RunClick(object sender, RoutedEventArgs e)
        {
            ShowVideo();

            try
            {
                // The virtual device returned by the capture service is shown as the location
                // label's content.
                camCaptureLocation.Content = _captureService.GetVirtualDevice();
            }
            catch (Exception ex)
            {
                _loggerService.Logger.Error("Unable to ran vcam: {ex}", ex.Message);
                var dialogResult = "Error occured: unable to run camera";
                // The message is passed as a dialog parameter, and the callback ignores the
                // result.
                _dialogService.ShowDialog("NotificationDialog",
                    new DialogParameters($"message={dialogResult}"), r => { });
                ShowImage();
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _clickCounter++;
            // On the fifth click the checkbox appears and the count restarts. Nothing here hides
            // the checkbox again.
            if (_clickCounter == 5)
            {
                DebugRecordVideoCheckBox.Visibility = Visibility.Visible;
                _clickCounter = 0;
            }
        }
    }
}
