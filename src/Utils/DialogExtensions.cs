/*
 * Brings a dialog control to the front by activating the application's main window and then the
 * control's parent window; does nothing unless the control is a window's direct content.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElraVio.Vcp.Utils
{
    public static class DialogExtensions
    {
        public static void BringToTheTop(this UserControl userControl)
        {
            Window window = userControl.Parent as Window;
            if(window != null)
            {
                System.Windows.Application.Current.MainWindow.Activate();
                window.Activate();
            }
        }
    }
}
