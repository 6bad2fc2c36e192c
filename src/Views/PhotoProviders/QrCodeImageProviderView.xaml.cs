/*
 * Restarts the spinner icon's animation whenever its visibility changes.
 */
using System.Windows;
using MahApps.Metro.IconPacks;

namespace ElraVio.Vcp.Views
{
    /// <summary>
    /// Interaction logic for QrCodeImageProviderView.xaml
    /// </summary>
    public partial class QrCodeImageProviderView
    {
        public QrCodeImageProviderView()
        {
            InitializeComponent();
        }

        private void Spinner_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on both showing and hiding.
            Spinner.Spin = true;
        }
    }
}
