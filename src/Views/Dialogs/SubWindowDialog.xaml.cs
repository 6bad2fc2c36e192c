/*
 * Compact always-on-top window anchored near the bottom-right of the screen's work area that
 * closes as soon as it loses focus. Two flags suppress that auto-close: _isClosing during an
 * explicit close, and _isDialogOpening while the settings dialog opens and takes focus. The expand
 * click and the SignedOutEvent both close it and show the main window through the appearance
 * service. The settings click opens SettingsDialog through Prism's dialog service, passing offsets
 * derived from the click point.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElraVio.Vcp.Config;
using ElraVio.Vcp.Events;
using ElraVio.Vcp.Services;
using ElraVio.Vcp.ViewModels.Dialogs;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace ElraVio.Vcp.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for SubWindow.xaml
    /// </summary>
    public partial class SubWindowDialog : System.Windows.Controls.UserControl
    {
		private Window _window;
		private Window _mainWindow;
		/// <summary>
		/// Set on every explicit close path so the deactivation that follows Close does not close
		/// the window again.
		/// </summary>
		private bool _isClosing;

		/// <summary>
		/// True from the settings click until the dialog service's callback runs.
		/// </summary>
		private bool _isDialogOpening;
		
		#region Readonly Fields

		private readonly IApplicationAppearanceService _applicationAppearanceService;

		private readonly IDialogService _dialogService;

		#endregion Readonly Fields

		#region Constructors


		public SubWindowDialog(	
			IApplicationAppearanceService applicationAppearanceService,
			IDialogService dialogService,
			IEventAggregator ea
			)
        {
            InitializeComponent();			

			_applicationAppearanceService = applicationAppearanceService;
			_dialogService = dialogService;

			ea.GetEvent<SignedOutEvent>().Subscribe(SignedOutEventHandler);

			Loaded += SubWindowDialog_Loaded;
		}


		#endregion

		private void SignedOutEventHandler()
		{
			OpenMainWindow();
		}

		private void SubWindowDialog_Loaded(object sender, RoutedEventArgs e)
		{
			_mainWindow = System.Windows.Application.Current.MainWindow;

			//Tune window position
			_window = Window.GetWindow(this);
			_window.Deactivated += WindowDeactivated;

			var p = SystemParameters.WorkArea;
			// Example: work area Right 1920 and grid Width 300 give Left 1530; Bottom 1040 and
			// Height 200 give Top 810.
			_window.Left = p.Right - TheGrid.Width - 90d;
			_window.Top = p.Bottom - TheGrid.Height - 30d;
			_window.Activate();
			_window.Topmost = true;
		}

		private void WindowDeactivated(object sender, System.EventArgs e)
		{
			if (!_isClosing && !_isDialogOpening)
			{
				_window.Close();
			}
		}

		private void OpenMainWindow()
		{
			_isClosing = true;
			// The flag is set before Close so the Deactivated raised by closing is ignored.
			_window.Close();
			_applicationAppearanceService.ShowMainWindow();

		}

		private void ExpandClick(object sender, MouseButtonEventArgs e)
		{
			OpenMainWindow();
		}

		private void SettingsClick(object sender, MouseButtonEventArgs e)
		{
			_isDialogOpening = true;
			// Measured relative to the main window because SettingsDialog adds the main window's
			// Top and Left back to these offsets.
			var p = e.GetPosition(_mainWindow);
			// Adjust popup position
			var topOffset = p.Y - Constants.SettingsDialog.Margin;
			var leftOffset = p.X - Constants.SettingsDialog.Margin;

			// Parameters go in query-string form; the callback runs when the dialog closes and
			// re-enables auto-close.
			_dialogService.Show("SettingsDialog",
				new DialogParameters($"top={topOffset}&left={leftOffset}"), r => { _isDialogOpening = false; });
		}

		private void CloseClick(object sender, MouseButtonEventArgs e)
		{
			_isClosing = true;
			_window.Close();
		}
	}
}
