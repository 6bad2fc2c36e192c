/*
 * Performs sign-in while its view is shown and routes the outcome. OnNavigatedTo picks password
 * sign-in when both email and pwd parameters are present, and token sign-in otherwise. It then
 * attaches WhenSignInDone as a continuation. WhenSignInDone turns a faulted task into an ERROR
 * result and publishes SignedInEvent on success or on a token sign-in with no connection. In every
 * other case it sends the user back to the sign-in view with an error text chosen by status.
 * Dialogs and navigation go through the dispatcher because the continuation does not run on the UI
 * thread.
 */
using ElraVio.Vcp.Config;
using ElraVio.Vcp.Events;
using ElraVio.Vcp.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace ElraVio.Vcp.ViewModels
{
    public class SignInIdleViewModel : BindableBase, INavigationAware
    {
        private ILoggerService _logger;
        private readonly INetworkService _networkService;
        private readonly IRegionManager _regionManager;
        private readonly IDialogService _dialogService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IEventAggregator _ea;
        public SignInIdleViewModel(ILoggerService loggerService, INetworkService networkService, IRegionManager regionManager, IEventAggregator ea, IDialogService dialogService, IAnalyticsService analyticsService) { 
            _logger = loggerService;
            _networkService = networkService;
            _regionManager = regionManager;
            _dialogService = dialogService;
            _analyticsService = analyticsService;
            _ea = ea;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _logger.Logger.Info("Signing in");

            // SignInViewModel.SignIn supplies these; a missing or non-string value in either one
            // falls back to token sign-in.
            var email = navigationContext.Parameters["email"] as string;
            var pwd = navigationContext.Parameters["pwd"] as string;
            if (email is null || pwd is null)
            {
                _analyticsService.TrackEventAsync("User", "Sign In With Token");
                // ContinueWith without a scheduler runs WhenSignInDone on a thread-pool thread.
                _networkService.SignInAsync().ContinueWith(WhenSignInDone);
            }
            else
            {
                _analyticsService.TrackEventAsync("User", "Sign In With Password");
                _networkService.SignInWithPwdAsync(email, pwd).ContinueWith(WhenSignInDone);
            }
        }

        /// <summary>
        /// Reading Result on a faulted or cancelled task throws an AggregateException, which is
        /// logged and treated as ERROR. As a result, every path ends either in SignedInEvent or in
        /// navigation back to the sign-in view.
        /// </summary>
        private void WhenSignInDone(Task<SignInResult> signInTask)
        {
            SignInResult signInResult;
            try
            {
                signInResult = signInTask.Result;
            }
            catch (Exception e)
            {
                _logger.Logger.Error(e, "Unable To Sign In");
                signInResult = new SignInResult() { Status = SignInStatus.ERROR };
            }
            _logger.Logger.Info("Signing in result: {0}", signInResult.Status.ToString());
            switch (signInResult.Status)
            {
                case SignInStatus.OK:
                    _analyticsService.TrackEventAsync("User", "Sign In", "Success");
                    // Publishing is the only success signal; this view model does not navigate on
                    // success.
                    _ea.GetEvent<SignedInEvent>().Publish(signInResult.Login);
                    break;
                case SignInStatus.NO_CONNECTION:
                    // For token sign-in without a connection, the user is told about the
                    // connection but the returned login is still published, so the app proceeds as
                    // signed in.
                    if (signInResult.Kind == SignInKind.WITH_TOKEN)
                    {
                        _logger.Logger.Error("No internet connection. Signing in...");
                        var message = "No internet connection.";
                        // ShowDialog is modal, so Invoke blocks this pool thread until the
                        // notification is dismissed, and SignedInEvent is published only
                        // afterwards.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            _dialogService.ShowDialog("NotificationDialog", new DialogParameters("message=" + message), r => { });
                        });
                        _ea.GetEvent<SignedInEvent>().Publish(signInResult.Login);
                    }
                    else
                    {
                        // Here the status is always NO_CONNECTION, so this switch yields the
                        // no-connection text.
                        string errorText = "";
                        switch (signInResult.Status)
                        {
                            case SignInStatus.NO_CONNECTION:
                                errorText = "No internet connection.";
                                break;
                            case SignInStatus.ERROR:
                                errorText = "An error occured. Please, try again later.";
                                _analyticsService.TrackEventAsync("User", "Sign In", "Error");
                                break;
                            case SignInStatus.INCORRECT:
                                errorText = "Incorrect email or password.";
                                _analyticsService.TrackEventAsync("User", "Sign In", "Incorrect");
                                break;
                            case SignInStatus.SUBSCRIPTION_INACTIVE:
                                _analyticsService.TrackEventAsync("User", "Sign In", "Inactive");
                                _ea.GetEvent<SubscriptionInactiveEvent>().Publish();
                                errorText = "Subscription not active.";
                                break;
                        }
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            NavigationParameters p = new NavigationParameters();
                            // SignInViewModel.OnNavigatedTo casts isError to bool and reads
                            // errorText as a string to show the message.
                            p.Add("isError", true);
                            p.Add("errorText", errorText);
                            _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri("SignInView", UriKind.Relative), p);
                        });
                    }
                    break;
                // Handles ERROR, INCORRECT and SUBSCRIPTION_INACTIVE; a status not listed here
                // leaves errorText empty but still returns to the sign-in view in error mode.
                default:
                    {
                        string errorText = "";
                        switch (signInResult.Status)
                        {
                            case SignInStatus.NO_CONNECTION:
                                errorText = "No internet connection.";
                                break;
                            case SignInStatus.ERROR:
                                errorText = "An error occured. Please, try again later.";
                                _analyticsService.TrackEventAsync("User", "Sign In", "Error");
                                break;
                            case SignInStatus.INCORRECT:
                                errorText = "Incorrect email or password.";
                                _analyticsService.TrackEventAsync("User", "Sign In", "Incorrect");
                                break;
                            case SignInStatus.SUBSCRIPTION_INACTIVE:
                                _analyticsService.TrackEventAsync("User", "Sign In", "Inactive");
                                // Published before navigating, so subscribers learn of the
                                // inactive subscription while the user is sent back to the sign-in
                                // form.
                                _ea.GetEvent<SubscriptionInactiveEvent>().Publish();
                                errorText = "Subscription not active.";
                                break;
                        }
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            NavigationParameters p = new NavigationParameters();
                            p.Add("isError", true);
                            p.Add("errorText", errorText);
                            _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri("SignInView", UriKind.Relative), p);
                        });
                    }
                    break;
            }
        }
    }

}
