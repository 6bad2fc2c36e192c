/*
 * Main application window that gives its view model a load notification, lets the user drag it by
 * a panel, and closes the application's main window from its close button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElraVio.Vcp.Config;
using ElraVio.Vcp.ViewModels;
using MahApps.Metro.IconPacks;
using Prism.Ioc;
using Prism.Regions;

namespace ElraVio.Vcp.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {		
		private IRegionManager _regionManager;
		private IContainerExtension _container;

		public MainWindow(
			IContainerExtension container,
			IRegionManager regionManager
			)
		{			
			InitializeComponent();

			_regionManager = regionManager;
			_container = container;

			Loaded += MainWindow_Loaded;
		}

		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			var region = _regionManager.Regions[Constants.Navigation.ContentRegion];

			(DataContext as MainWindowViewModel).OnWindowLoaded();
		}

		private void dragPanel_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// WPF's DragMove requires the left mouse button to be down, otherwise it throws
			// InvalidOperationException.
			DragMove();
		}

		private void closeBtn_Click(object sender, RoutedEventArgs e)
		{
			// Closes Application.Current.MainWindow, which need not be this instance.
			Application.Current.MainWindow.Close();
		}
	}
}
