using System.Windows.Controls;

namespace ElraVio.Vcp.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for NotificationDialog.xaml
    /// </summary>
    public partial class NotificationDialog : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML. Behaviour lives in bindings and the view model.
        /// </summary>
        public NotificationDialog()
        {
            InitializeComponent();
        }
    }
}
