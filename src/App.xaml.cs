/*
 * Startup entry point: it configures log4net, reads the launch arguments, enforces a single
 * running instance and registers every service, view and dialog with the Prism container. A second
 * instance does not start; unless it is silent, it sends an event over a named pipe and shuts
 * down. In silent mode the shell window is created and closed, analytics and IPC services are
 * built, and the window is never shown. The _silentMode flag is set in OnStartup and then read by
 * InitializeShell and OnInitialized, so that order matters.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using ElraVio.Vcp.Services;
using ElraVio.Vcp.Utils;
using ElraVio.Vcp.Views;
using ElraVio.Vcp.Views.Dialogs;
using ElraVio.Vcp.Views.Elements;
using log4net.Config;
using Prism.Ioc;
using Prism.Unity;

namespace ElraVio.Vcp
{
    /// <summary>
    /// Pairs an updating state with the mode of the update check; the mode is Unknown when the
    /// caller leaves it out.
    /// </summary>
    public class UpdatingState
    {
        public UpdatingStateEnum State;
        public UpdatingCheckModeEnum CheckMode;
        public UpdatingState(UpdatingStateEnum state, UpdatingCheckModeEnum updatingCheckMode = UpdatingCheckModeEnum.Unknown)
        {
            State = state;
            CheckMode = updatingCheckMode;
        }
    }
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : PrismApplication
    {
        private Mutex _singleInstanceMutex;
        /// <summary>
        /// Set only by the silent argument and read later during shell setup and initialization.
        /// </summary>
        private bool _silentMode;
        
        protected void NotifyStarted()
        {

        }

        protected override void OnStartup(StartupEventArgs e)
        {
            XmlConfigurator.Configure();

            // process launch arguments
            if (e.Args.Length == 1)
            {
                // Only exactly one argument is inspected; with zero or two or more arguments,
                // startup continues normally and not in silent mode.
                if (e.Args.First() == KnownStrings.SilentModeArg)
                {
                    _silentMode = true;
                }
                else
                {
                    // Any other single argument prints usage and ends startup before the mutex is
                    // created.
                    Console.WriteLine($"Usage: {AppDetailsService.ProductExecutableName}.exe [-silent]");
                    Current.Shutdown();
                    return;
                }
            }
            
            bool createdNew = false;
            // The named mutex is created already owned; createdNew is false when another process
            // holds that name. Keeping it in a field keeps it referenced for the life of the app.
            _singleInstanceMutex = new Mutex(true, KnownStrings.SingleInstanceMutexName, out createdNew);
            if (!createdNew)
            {
                // A silent second instance exits without sending the event.
                if (!_silentMode) 
                    PipeEventsSender.SendEvent(KnownStrings.SingleInstanceStarted, KnownStrings.SingleInstancePipeName);
                Current.Shutdown();
                return;
            }
            // Prism's container setup, shell creation and initialization only run when this line
            // is reached.
            base.OnStartup(e);
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Each service is registered as a singleton, so every resolve returns the same
            // instance.
            containerRegistry.RegisterSingleton<ILoggerService, LoggerService>();
            containerRegistry.RegisterSingleton<IAppConfigService, AppConfigService>();
            containerRegistry.RegisterSingleton<IFileSystemService, FileSystemService>();
            containerRegistry.RegisterSingleton<INetworkService, NetworkService>();
            containerRegistry.RegisterSingleton<IAnalyticsService, AnalyticsService>();
            containerRegistry.RegisterSingleton<IUpdatingService, UpdatingService>();
            containerRegistry.RegisterSingleton<IApplicationAppearanceService, ApplicationAppearanceService>();
            containerRegistry.RegisterSingleton<IApplicationRunningModeService, ApplicationRunningModeService>();
            containerRegistry.RegisterSingleton<ICameraPluginService, CameraPluginService>();
            containerRegistry.RegisterSingleton<ICaptureService, CaptureService>();
            containerRegistry.RegisterSingleton<IAvatarService, AvatarService>();
            containerRegistry.RegisterSingleton<IBackgroundService, BackgroundService>();
            containerRegistry.RegisterSingleton<ISettingsService, SettingsService>();
            // one IpcService, whether asked for by its interface or, in silent mode, by its class
            containerRegistry.RegisterSingleton<IpcService>();
            containerRegistry.Register<IIpcService, IpcService>();

            // View names become navigation targets for the region manager.
            containerRegistry.RegisterForNavigation<SignInView>();
            containerRegistry.RegisterForNavigation<SignInIdleView>();
            containerRegistry.RegisterForNavigation<GuideView>();
            containerRegistry.RegisterForNavigation<RecommendationsView>();
            containerRegistry.RegisterForNavigation<StartScreenView>();
            containerRegistry.RegisterForNavigation<TakeImageView>();
            containerRegistry.RegisterForNavigation<ConfirmImageView>();
            containerRegistry.RegisterForNavigation<QrCodeImageProviderView>();
            containerRegistry.RegisterForNavigation<DragAndDropImageView>();
            containerRegistry.RegisterForNavigation<AvatarGenerationIdleView>();
            containerRegistry.RegisterForNavigation<AvatarCompleteView>();
            containerRegistry.RegisterForNavigation<PluginManagementView>();
            containerRegistry.RegisterForNavigation<SettingsView>();

            containerRegistry.RegisterDialog<NotificationDialog>();
            containerRegistry.RegisterDialog<OptionSelectionDialog>();
            containerRegistry.RegisterDialog<SettingsDialog>();
            containerRegistry.RegisterDialog<SubWindowDialog>();
            containerRegistry.RegisterDialog<UpdateProgressDialog>();
        }

        protected override Window CreateShell()
        {
            // Resolving through the container injects the window's constructor dependencies.
            return Container.Resolve<MainWindow>();
        }

        protected override void InitializeShell(Window shell)
        {
            // The base call assigns the shell to MainWindow, so it must run before MainWindow is
            // passed to Init.
            base.InitializeShell(shell);
            
            var appearanceService = Container.Resolve<IApplicationAppearanceService>();
            appearanceService.Init(this.MainWindow);
            if (_silentMode)
            {
                // Resolving creates these singletons so they run without any UI; the returned
                // instances are kept by the container.
                Container.Resolve<IAnalyticsService>();
                Container.Resolve<IpcService>();
                shell.Close();
            }
        }

        protected override void OnInitialized()
        {
            Container.Resolve<ILoggerService>().Logger.Info("Running silent mode: {0}", _silentMode);
            if (!_silentMode)
            {
                // The base implementation shows the main window, so skipping it keeps silent mode
                // windowless.
                base.OnInitialized();
            }
        }
    }
}
