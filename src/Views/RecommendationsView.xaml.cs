using System.Windows.Controls;

namespace ElraVio.Vcp.Views
{
    /// <summary>
    /// Interaction logic for RecommendationsView.xaml
    /// </summary>
    public partial class RecommendationsView : UserControl
    {
        public RecommendationsView()
        {
            InitializeComponent();
        }
    }
}
