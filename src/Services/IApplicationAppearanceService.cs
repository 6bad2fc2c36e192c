/*
 * Contract for the application window and shell: initialize with a Window, show the main window,
 * clear the notify icon and exit the application.
 */
using System.Windows;
using System.Windows.Forms;
using ElraVio.Vcp.Events;
using Prism.Events;
using Newtonsoft.Json;

namespace ElraVio.Vcp.Services
{
    public interface IApplicationAppearanceService
    {
        void ClearNotifyIcon();

        void Init(Window window);

        bool IsInitialized { get; }

        void ExitApplication();

        void ShowMainWindow();
    }
}
