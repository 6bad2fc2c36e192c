/*
 * Keeps the update progress dialog in front of the main window: once loaded it calls
 * BringToTheTop, and repeats that each time the main window is activated until the control
 * unloads.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using ElraVio.Vcp.Services;
using ElraVio.Vcp.Utils;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using Prism.Unity;

namespace ElraVio.Vcp.Views.Dialogs {
	/// <summary>
	/// Логика взаимодействия для UpdateProgressDialog.xaml
	/// </summary>
	public partial class UpdateProgressDialog : UserControl {
        private Window _mainWindow;
		public UpdateProgressDialog() {
			this.InitializeComponent();
		}

		private void UserControl_Loaded( object sender , RoutedEventArgs e ) {
            _mainWindow = Application.Current.MainWindow;
            _mainWindow.Activated += _mainWindow_Activated;
            // The main window outlives this control, so the handler is removed on Unloaded;
            // otherwise activation would keep calling into a dialog no longer shown.
            this.Unloaded += ( o , ev ) => { _mainWindow.Activated -= _mainWindow_Activated; };
            this.BringToTheTop();
        }

        private void _mainWindow_Activated( object sender , EventArgs e ) {
            this.BringToTheTop();
        }
    }
}
