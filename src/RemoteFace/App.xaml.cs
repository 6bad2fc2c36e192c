using System;
using System.Linq;
using System.Threading;
using System.Windows;
using ElraVio.Vcp.Services;
using ElraVio.Vcp.Utils;
using ElraVio.Vcp.Views;
using log4net.Config;
using Prism.Ioc;
using Prism.Unity;

namespace ElraVio.Vcp
{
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
                if (e.Args.First() == KnownStrings.SilentModeArg)
                {
                    _silentMode = true;
                }
                else
                {
                    Console.WriteLine($"Usage: {AppDetailsService.ProductExecutableName}.exe [-silent]");
                    Current.Shutdown();
                }
            }
            
            bool createdNew = false;
            _singleInstanceMutex = new Mutex(true, KnownStrings.SingleInstanceMutexName, out createdNew);
            if (!createdNew)
            {
                if (!_silentMode) 
                    PipeEventsSender.SendEvent(KnownStrings.SingleInstanceStarted, KnownStrings.SingleInstancePipeName);
                Current.Shutdown();
                return;
            }
            base.OnStartup(e);
        }

        protected override Window CreateShell()
        {
            return Container.Resolve<MainWindow>();
        }

        protected override void InitializeShell(Window shell)
        {
            base.InitializeShell(shell);
            
            var appearanceService = Container.Resolve<IApplicationAppearanceService>();
            appearanceService.Init(this.MainWindow);
            if (_silentMode)
            {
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
                base.OnInitialized();
            }
        }
    }
}
