// Stand-in for Prism.Unity's PrismApplication (Prism is not served by the registry).
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using Unity;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        protected IContainerExtension Container { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Registers only these four services and loads no modules, while Prism's application
            // registers more services and initializes its module catalog.
            var container = new UnityContainerExtension();
            Container = container;
            var regionManager = new RegionManager(container);
            container.Instance.RegisterInstance<IContainerExtension>(container);
            container.Instance.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.Instance.RegisterInstance<IRegionManager>(regionManager);
            container.Instance.RegisterInstance<IDialogService>(new DialogService(container));
            RegionManager.DefaultRegionManager = regionManager;
            ViewModelLocator.ViewModelFactory = container.Resolve;

            RegisterTypes(container);
            var shell = CreateShell();
            if (shell != null)
            {
                InitializeShell(shell);
            }
            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract Window CreateShell();

        protected virtual void InitializeShell(Window shell)
        {
            MainWindow = shell;
        }

        protected virtual void OnInitialized()
        {
            MainWindow?.Show();
        }
    }
}
