/*
 * Turns mouse-wheel input over a ListBox into horizontal scrolling of the ScrollViewer named
 * "scroll" inside its template.
 */
using System.Windows.Controls;
using System.Windows.Input;
using ElraVio.Vcp.Services;
using ElraVio.Vcp.ViewModels;

namespace ElraVio.Vcp.Views
{
    /// <summary>
    /// Interaction logic for AvatarCompleteView.xaml
    /// </summary>
    public partial class AvatarCompleteView : UserControl
    {
		private AvatarCompleteViewModel vm;
		public AvatarCompleteView()
		{
			InitializeComponent();
			vm = this.DataContext as AvatarCompleteViewModel;
		}

		private void Scroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			var scrollViewer = (sender as ListBox).Template.FindName("scroll", (sender as ListBox)) as ScrollViewer;
			// With Delta 120 (one wheel notch up) and an offset of 300, the new offset is 180, so
			// the list moves left.
			scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - e.Delta);
			// Marking it handled stops the default vertical wheel scrolling.
			e.Handled = true;
		}
	}
}
