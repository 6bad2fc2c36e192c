using System.Windows.Controls;

namespace ElraVio.Vcp.Views
{
    /// <summary>
    /// Interaction logic for AvatarGenerationIdleView.xaml
    /// </summary>
    public partial class AvatarGenerationIdleView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML. Behaviour lives in bindings and the view model.
        /// </summary>
        public AvatarGenerationIdleView()
        {
            InitializeComponent();
        }
    }
}
