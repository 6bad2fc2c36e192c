using System.Windows.Controls;

namespace ElraVio.Vcp.Views
{
    /// <summary>
    /// Interaction logic for ConfirmImageView.xaml
    /// </summary>
    public partial class ConfirmImageView : UserControl
    {
        public ConfirmImageView()
        {
            // Loads the XAML markup. Named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
