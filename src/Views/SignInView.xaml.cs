/*
 * Sign-in form that shows placeholder legends over the email and password fields, hiding a legend
 * on focus or click and restoring it only when the field is left empty. The password is read from
 * the PasswordBox in code and passed to the view model as the sign-in command parameter; only its
 * length is pushed on change. Enter triggers sign-in when the view model's CanSignIn allows it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using ElraVio.Vcp.ViewModels;
using Prism.Regions;

namespace ElraVio.Vcp.Views
{
    /// <summary>
    /// Interaction logic for SignInView.xaml
    /// </summary>
    public partial class SignInView : System.Windows.Controls.UserControl, INavigationAware
    {
        
        public SignInView()
        {
			// Subscribed before InitializeComponent, which is harmless since Loaded fires only
			// later.
			Loaded += SignInView_Loaded;
			InitializeComponent();		
			

		}

		/// <summary>
		/// Clearing on each Loaded discards any password present when the view is shown, including
		/// on return.
		/// </summary>
		private void SignInView_Loaded(object sender, RoutedEventArgs e)
		{
			//Disable autofill
			pwdTextbox.Clear();			
		}

		private void TextBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Clicking the legend hides it and moves focus into the box underneath.
			emailLegend.Visibility = Visibility.Hidden;
			emailTbox.Focus();
		}

		private void emailTbox_LostFocus(object sender, RoutedEventArgs e)
		{
			// The legend reappears only when focus leaves an empty field.
			if (string.IsNullOrEmpty(emailTbox.Text)) { emailLegend.Visibility = Visibility.Visible; }
		}

		private void emailTbox_GotFocus(object sender, RoutedEventArgs e)
		{
			emailLegend.Visibility = Visibility.Hidden;
		}

		private void pwdTextbox_LostFocus(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(pwdTextbox.Password)) { pwdLegend.Visibility = Visibility.Visible; }
		}

		private void Password_MouseDown(object sender, MouseButtonEventArgs e)
		{
			pwdLegend.Visibility = Visibility.Hidden;
			pwdTextbox.Focus();
		}

		private void pwdTextbox_GotFocus(object sender, RoutedEventArgs e)
		{
			pwdLegend.Visibility = Visibility.Hidden;
		}

		private void forgotLegend_MouseDown(object sender, MouseButtonEventArgs e)
		{
			var vm = this.DataContext as SignInViewModel;

			if (vm.ForgotPwdCommand.CanExecute())
			{
				vm.ForgotPwdCommand.Execute();
			}
		}

		private void SignIn_Click(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as SignInViewModel;
			if (vm.SignInCommand.CanExecute(""))
			{
				// The password text is handed over as the command parameter.
				vm.SignInCommand.Execute(pwdTextbox.Password);			
			}
		}

		/// <summary>
		/// Only the length is sent to the view model, not the password text.
		/// </summary>
		private void pwdTextbox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			(this.DataContext as SignInViewModel).PwdLength = pwdTextbox.Password.Length;
		}

		public void OnNavigatedTo(NavigationContext navigationContext)
		{
		}

		public bool IsNavigationTarget(NavigationContext navigationContext)
		{
			// Returning true lets Prism reuse this instance for every navigation to the view.
			return true;
		}

		public void OnNavigatedFrom(NavigationContext navigationContext)
		{
		}

		private void UserControl_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				var vm = this.DataContext as SignInViewModel;
				// Enter checks the view model's CanSignIn rather than the command's CanExecute.
				if (vm.CanSignIn)
				{
					vm.SignInCommand.Execute(this.pwdTextbox.Password);
				}
			}
		}
	}
}
