using System.Windows.Controls;

namespace ElraVio.Vcp.Views
{
    /// <summary>
    /// Interaction logic for GuideView.xaml
    /// </summary>
    public partial class GuideView : UserControl
    {
        public GuideView()
        {
            // Builds the visual tree from GuideView.xaml before anything else uses it.
            InitializeComponent();
        }
    }
}
