using System.Windows.Controls;

namespace ElraVio.Vcp.Views
{
    /// <summary>
    /// Interaction logic for SignInIdleView.xaml
    /// </summary>
    public partial class SignInIdleView : UserControl
    {
        public SignInIdleView()
        {
            InitializeComponent();
        }
    }
}
