/*
 * Accepts one dropped image file and passes its path to the view model's generate command. During
 * a drag over the icon, a single file with an allowed extension turns the icon green and anything
 * else shows no drop effect. The original brush is restored on drop and when the pointer leaves
 * the icon.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ElraVio.Vcp.Services;
using ElraVio.Vcp.ViewModels;

namespace ElraVio.Vcp.Views
{
    /// <summary>
    /// Interaction logic for DragAndDropImageView.xaml
    /// </summary>
    public partial class DragAndDropImageView : UserControl
    {
        private readonly ILoggerService _logger;
        /// <summary>
        /// Captured after InitializeComponent so it holds the background set in XAML and can be
        /// restored.
        /// </summary>
        private Brush dndIconColor;
       
        /// <summary>
        /// Stored upper case because extensions are upper-cased before comparison, so ".png" and
        /// ".PNG" both match.
        /// </summary>
        private List<string> allowedExtensions = new List<string>{".PNG", ".JPG", ".BMP", ".JPEG", ".HEIC", ".WEBP"};
        public DragAndDropImageView(ILoggerService logger)
        {
            _logger = logger;
            InitializeComponent();
            dndIconColor = dndIcon.Background;
        }

        private void ContentControl_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                // Only the first file is used on drop.
                var filePath = files.FirstOrDefault();
                _logger.Logger.Info("Dragging {0} files, selecting file {1}", files.Length, filePath);
                var extension = Path.GetExtension(filePath).ToUpper();
                // A disallowed extension leaves the icon highlighted and runs no command.
                if (!allowedExtensions.Contains(extension))
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }

                dndIcon.Background = dndIconColor;
                var vm = this.DataContext as DragAndDropImageViewModel;

                // The path is handed to the command only when CanExecute accepts it.
                if (vm.GenerateFromImageCommand.CanExecute(filePath))
                {
                    vm.GenerateFromImageCommand.Execute(filePath);
                }
            }
        }

        private void ContentControl_PreviewDragOver(object sender, DragEventArgs e)
        {
            bool isAllowed = true;
            // GetData returns null when the drag carries no file list, which is rejected along
            // with multi-file drags.
            var files = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (files == null || files.Length != 1)
            {
                isAllowed = false;
            }

            if (isAllowed)
            {
                var extension = Path.GetExtension(files.FirstOrDefault()).ToUpper();
                if (!allowedExtensions.Contains(extension))
                {
                    isAllowed = false;
                }
            }
            
            if (!isAllowed)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
            else
            {
                // Green highlight marks the drag as acceptable; it stays until a drop or leave
                // restores it.
                dndIcon.Background = new SolidColorBrush(Color.FromRgb(50, 168, 82));
            }
        }

        private void dndIcon_DragLeave(object sender, DragEventArgs e)
        {
            // A leave event while the pointer is still over the icon keeps the highlight.
            if (!dndIcon.IsMouseOver)
            {
                dndIcon.Background = dndIconColor;
            }
        }
    }
}
