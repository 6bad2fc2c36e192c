/*
 * Places the settings popup next to the main window and closes it when it loses focus or when the
 * main window closes. On load it takes the hosting window, hooks its Deactivated event and the
 * main window's Closed event, and offsets it by the view model's TopOffset and LeftOffset plus a
 * margin. The _isExiting flag, set by the share and log-out clicks, stops those two handlers from
 * reacting while those commands run. Each button runs its command if allowed, then closes the
 * popup.
 */
using System;
using System.Windows;
using ElraVio.Vcp.Config;
using ElraVio.Vcp.Services;
using ElraVio.Vcp.Utils;
using ElraVio.Vcp.ViewModels.Dialogs;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;

namespace ElraVio.Vcp.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for SettingsDialog.xaml
    /// </summary>
    public partial class SettingsDialog : System.Windows.Controls.UserControl
    {
		#region Fields

		/// <summary>
		/// Read from DataContext at construction; it supplies the offsets and the commands used by
		/// the handlers.
		/// </summary>
		private SettingsDialogViewModel _vm;

		/// <summary>
		/// Once true, the Deactivated and main-window Closed handlers no longer close the popup.
		/// </summary>
		private bool _isExiting;

		/// <summary>
		/// Null until Loaded fires, so every handler that uses it relies on the control having
		/// loaded first.
		/// </summary>
		private Window _window;

		private Window _mainWindow;

		#endregion

		#region Constructors


		public SettingsDialog(IRegionManager regionManager)
        {            
            InitializeComponent();
			Loaded += SettingsDialog_Loaded;		

			_isExiting = false;

			// Read after InitializeComponent so a DataContext set in XAML is already present; any
			// other type leaves _vm null.
			_vm = DataContext as SettingsDialogViewModel;
		}

		#endregion

		#region Methods

		private void SettingsDialog_Loaded(object sender, RoutedEventArgs e)
		{
			//Tune window position
			_window = Window.GetWindow(this);
			_window.Deactivated += Window_Deactivated;

			_mainWindow = Application.Current.MainWindow;
			_mainWindow.Closed += MainWindowClosed;
			// Detaches the main-window handler once the popup closes, so a later main-window close
			// doesn't reach a closed popup.
			_window.Closed += (s, args) => _mainWindow.Closed -= MainWindowClosed;
			
			// Example: main window at Top 100 with TopOffset 40 puts the popup at 140 plus the
			// margin.
			_window.Top = _mainWindow.Top + _vm.TopOffset + Constants.SettingsDialog.Margin;
			_window.Left = _mainWindow.Left + _vm.LeftOffset + Constants.SettingsDialog.Margin;

			_window.Owner = null;

			this.BringToTheTop();
		}

		void MainWindowClosed(object sender, EventArgs e)
		{
			if (!_isExiting)
			{
				// Skips the close when the popup is already hidden.
				if (_window.IsVisible)
				{
					_window.Close();
				}
			}
		}

		private void Window_Deactivated(object sender, EventArgs e)
		{
			if (!_isExiting)
			{
				// Loss of focus dismisses the popup through the view model's CloseDialog rather
				// than by closing the window directly.
				if (_window.IsVisible)
				{
					(DataContext as SettingsDialogViewModel).CloseDialog();
				}
			}
		}

		private void ShareClick(object sender, RoutedEventArgs e)
		{
			// Set before the command runs so deactivation during it doesn't trigger a second
			// close.
			_isExiting = true;
			if (_vm.ShareCommand.CanExecute())
			{
				_vm.ShareCommand.Execute();
			}
			_window.Close();
		}

		private void LogOutClick(object sender, RoutedEventArgs e)
		{
			_isExiting = true;
			if (_vm.SignOutCommand.CanExecute())
			{
				_vm.SignOutCommand.Execute();
			}
			_window.Close();
		}

		private void QuitClick(object sender, RoutedEventArgs e)
		{
			// Runs quit only if allowed, but closes the popup either way.
			if (_vm.QuitCommand.CanExecute())
			{
				_vm.QuitCommand.Execute();
			}
			_window.Close();
		}
		private void CheckForUpdatesClick(object sender, RoutedEventArgs e)
		{
			if (_vm.CheckUpdatesCommand.CanExecute())
			{
				_vm.CheckUpdatesCommand.Execute();
			}
			_window.Close();
		}
		#endregion
	}
}
