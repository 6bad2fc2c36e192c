/*
 * Backs the sign-in form. It enables signing in only when the trimmed email is a plain address and
 * a password has been typed. It then hands the email and password to SignInIdleView as navigation
 * parameters. When that view fails it navigates back here with isError and errorText, which
 * OnNavigatedTo turns into the error display.
 */
using ElraVio.Vcp.Config;
using ElraVio.Vcp.Services;
using ElraVio.Vcp.Services.Network;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Net.Mail;
using System.Windows.Navigation;

namespace ElraVio.Vcp.ViewModels
{
    public class SignInViewModel : BindableBase,INavigationAware
    {
        private INetworkService _networkService;
        private IRegionManager _regionManager;
        public DelegateCommand SignUpCommand { get; set; }
        public DelegateCommand ForgotPwdCommand { get; set; }
        /// <summary>
        /// The password arrives as the command parameter; only its length is kept here, in
        /// PwdLength.
        /// </summary>
        public DelegateCommand<string> SignInCommand { get; set; }


        public SignInViewModel(INetworkService networkService, IRegionManager regionManager) { 
            _networkService = networkService;
            _regionManager = regionManager;
            SignInCommand = new DelegateCommand<string>(SignIn);
            SignUpCommand = new DelegateCommand(SignUp);
            ForgotPwdCommand = new DelegateCommand(ForgotPwd);
            // Listening to its own PropertyChanged keeps CanSignIn in step with Email and
            // PwdLength.
            PropertyChanged += SignInPropertyChanged;
            CanSignIn = false;
        }

        /// <summary>
        /// An email that fails VerifyEmail is sent as an empty string instead.
        /// </summary>
        void ForgotPwd()
        {
            if (VerifyEmail(Email))
            {
                _networkService.ForgotPwd(Email);
            } else
            {
                _networkService.ForgotPwd("");
            }
        }

        void SignUp()
        {
            _networkService.SignUp();
        }

        public void SignInPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Email" || e.PropertyName == "PwdLength")
            {
                CanSignIn = VerifyEmail(Email) && PwdLength > 0;
            }
        }

        private string _errorText;

        /// <summary>
        /// Starts true, but OnNavigatedTo sets it on every visit to this view.
        /// </summary>
        private bool _isErrorMode = true;
        public bool IsErrorMode { 
            get { return _isErrorMode; }
            set {
                _isErrorMode = value;
                RaisePropertyChanged("IsErrorMode");
            }
        }

        public string ErrorText { 
            get { return _errorText; } 
            set 
            {
                _errorText = value;
                RaisePropertyChanged("ErrorText");
            }
        }

        private bool VerifyEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            } 
        }


        private int _pwdLength;
        public int PwdLength
        {
            get => _pwdLength;
            set
            {
                _pwdLength = value;
                RaisePropertyChanged("PwdLength");
            }
        }

        private bool _canSignIn;
        public bool CanSignIn
        {
            get
            {
                return _canSignIn;
            }

            set
            {
                _canSignIn = value;
                RaisePropertyChanged("CanSignIn");
            }
        }

        private string _email;

        public string Email
        {
            get => _email;
            set
            {
                // Trimming keeps surrounding spaces out of VerifyEmail and the navigation
                // parameters; a null value throws here.
                _email = value.Trim();
                RaisePropertyChanged("Email");
            }
        }

        private void SignIn(string pwd)
        {
            NavigationParameters p = new NavigationParameters();
            p.Add("email", Email);
            p.Add("pwd", pwd);
            _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri("SignInIdleView", UriKind.Relative), p);
        }

        /// <summary>
        /// Without an isError parameter the error display is turned off, though ErrorText keeps its
        /// last value.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters["isError"] != null)
            {
                IsErrorMode = (bool)navigationContext.Parameters["isError"];
                ErrorText = navigationContext.Parameters["errorText"] as string;
            } else
            {
                IsErrorMode = false;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            
        }
    }
}
