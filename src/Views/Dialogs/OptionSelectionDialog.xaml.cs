using System.Windows.Controls;

namespace ElraVio.Vcp.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for OptionSelectionDialog.xaml
    /// </summary>
    public partial class OptionSelectionDialog : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML. Behaviour lives in bindings and the view model.
        /// </summary>
        public OptionSelectionDialog()
        {
            InitializeComponent();
        }
    }
}
