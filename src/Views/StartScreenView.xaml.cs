/*
 * Start screen that attaches the region manager to its PhotoProvider element so Prism can resolve
 * regions declared inside it, and checks the selfie toggle each time it loads.
 */
using System.Windows;
using System.Windows.Controls;
using ElraVio.Vcp.Services;
using Prism.Ioc;
using Prism.Regions;

namespace ElraVio.Vcp.Views
{
    /// <summary>
    /// Interaction logic for StartScreenView.xaml
    /// </summary>
    public partial class StartScreenView : System.Windows.Controls.UserControl
    {
		private readonly ILoggerService _logger;

		public StartScreenView(

			ILoggerService logger,
			IRegionManager regionManager
			)
        {
            InitializeComponent();
			_logger = logger;

			Loaded += StartScreenView_Loaded;
			RegionManager.SetRegionManager(this.PhotoProvider, regionManager);
		}

		void StartScreenView_Loaded(object sender, RoutedEventArgs e)
		{
			// Runs on every Loaded, so the selfie option is reselected whenever the view
			// reappears.
			TakeASelfieBtn.IsChecked = true;
		}
	}
}
