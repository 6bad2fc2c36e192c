/*
 * Runs avatar generation for a uuid while showing a waiting header, then moves on to the result or
 * to an error. OnNavigatedTo starts a background task that calls GenerateAvatar. Its continuation,
 * GenerationDone, shows an error dialog on the UI thread for a non-zero code. For code 0 it
 * records the uuid as the last avatar, renders all background previews and publishes
 * AvatarGeneratedEvent. This view model subscribes to that event on the UI thread and navigates to
 * AvatarCompleteView with the uuid, code and a title.
 */
using ElraVio.Vcp.Config;
using ElraVio.Vcp.Events;
using ElraVio.Vcp.Services;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace ElraVio.Vcp.ViewModels
{
    public class AvatarGenerationIdleViewModel : BindableBase, INavigationAware, INamed {
        private readonly IRegionManager _regionManager;
        private readonly IAvatarService _avatarService;
        private readonly IEventAggregator _ea;
        private readonly IFileSystemService _fs;
        private readonly ILoggerService _logger;
        private readonly IDialogService _dialogService;
        private readonly IAppConfigService _appConfigService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IBackgroundService _backgroundService;
        private Task<Events.AvatarGenerationStatus> generationTask;
        /// <summary>
        /// Result code compared against the generation result to pick the face-not-found message.
        /// </summary>
        private const int NO_FACE_FOUND = 26;
        private string _headerText;


        public AvatarGenerationIdleViewModel(ICameraPluginService cameraPluginService , 
            IAvatarService avatarService ,
            IRegionManager regionManager,
            IEventAggregator ea,
            IFileSystemService fs,
            ILoggerService logger,
            IDialogService dialogService,
            IAppConfigService appConfigService,
            IAnalyticsService analyticsService,
            IBackgroundService backgroundService)
        {
            _regionManager = regionManager;
            _avatarService = avatarService;
            _ea = ea;
            _fs = fs;
            _logger = logger;
            _dialogService = dialogService;
            _appConfigService = appConfigService;
            _analyticsService = analyticsService;
            _backgroundService = backgroundService;

            // ThreadOption.UIThread matters here: the event is published from a thread-pool
            // continuation, while the handler navigates regions.
            _ea.GetEvent<Events.AvatarGeneratedEvent>().Subscribe(GenerationDoneEventHandler , ThreadOption.UIThread);
        }

        private void GenerationDoneEventHandler(Events.AvatarGenerationStatus status) {
            NavigationParameters param = new NavigationParameters();
            param.Add("uuid", status.uuid);
	        param.Add("code", status.code);
            // This title becomes the header text of AvatarCompleteView.
            param.Add("title", "Your avatar is ready!");
            _regionManager.RequestNavigate(Constants.Navigation.ContentRegion , new Uri("AvatarCompleteView" , UriKind.Relative),  param);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public string DisplayName => "Avatar Generation";

        public string HeaderText {
            get => _headerText;
            set {
                _headerText = value;
                RaisePropertyChanged( nameof(HeaderText) );
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _analyticsService.TrackNamedAsync(this);
            _logger.Logger.Info("AvatarGenerationViewModel: OnNavigatedTo");
            string uuid = navigationContext.Parameters["uuid"] as string;

            // A missing or non-bool recalculation parameter counts as false.
            bool recalculation = (navigationContext.Parameters["recalculation"] is bool b) ? b : false;
            HeaderText = recalculation ? "Updating avatar..." : "Generating avatar...";

            _logger.Logger.Info("uuid = {uuid}" , uuid);

            if (string.IsNullOrEmpty(uuid))
            {
                throw new Exception("avatar UUID us empty");
            }

            // Created with the constructor, so nothing runs until Start below; the continuation is
            // attached first and receives the finished task.
            generationTask = new Task<ElraVio.Vcp.Events.AvatarGenerationStatus>(() =>
            {
                _logger.Logger.Info("Starting to run avatar generatioin task for {uuid}" , uuid);

                int code = _avatarService.GenerateAvatar(uuid);

               

                return new Events.AvatarGenerationStatus { code = code, uuid = uuid };
            });

            generationTask.ContinueWith(GenerationDone);

            generationTask.Start();
        }

        /// <summary>
        /// A zero code is tracked but shows no dialog. NO_FACE_FOUND gets its own message and every
        /// other code a generic one. Whichever button closes the dialog, the user is sent back to
        /// StartScreenView.
        /// </summary>
        private void HandleBadCode(int code) {

            _analyticsService.TrackEventAsync(DisplayName, "Avatar Not Generated", $"Code {code}");
            if (code == 0) {
                return;
            }
            string message ;
            if (code == NO_FACE_FOUND) {
                message = "Face was not found on the image. Please, try another one.";
            }
            else
            {
                message = "An error occured during avatar generation.";
            }

            _dialogService.ShowDialog("NotificationDialog",
                                    new DialogParameters($"message={message}"),
                                        (r) => {
                                            _regionManager.RequestNavigate(Constants.Navigation.ContentRegion , new Uri("StartScreenView" , UriKind.Relative));
                                        });

            
        }
        
        /// <summary>
        /// Runs as a task continuation off the UI thread, so UI work goes through the dispatcher.
        /// For code 0, previews for every background are generated before the event is published,
        /// so the next screen's preview lookups come after that work.
        /// </summary>
        private async Task GenerationDone(Task<ElraVio.Vcp.Events.AvatarGenerationStatus> finishedTask)
        {
            // Reading Result rethrows if the generation task faulted.
            int code = finishedTask.Result.code;
            if (code != 0) {
                Application.Current.Dispatcher.Invoke(() => {
                    HandleBadCode(code);
                });
              
                return;
            }

            var status = new Events.AvatarGenerationStatus {
                code = code,
                uuid = finishedTask.Result.uuid
            };
            _appConfigService.LastAvatarUuid = status.uuid;
            _logger.Logger.Info("Generation done. uuid = {uuid} Code = {code}", status.uuid, code);

            await _analyticsService.TrackEventAsync(DisplayName, "Avatar Generated", "");

            _fs.GetAvatarFiles(status.uuid, null);
            _fs.GetAvatarDirectory(status.uuid, null);

            await Task.Run(() =>
            {
                _backgroundService.GenerateAllPreviews(finishedTask.Result.uuid);

            });

            _ea.GetEvent<Events.AvatarGeneratedEvent>().Publish(status);
        }
        
    }
}
