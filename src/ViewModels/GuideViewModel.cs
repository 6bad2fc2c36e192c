/*
 * Moves the guide screen on to RecommendationsView when NextCommand runs, logging the step first;
 * it holds no other state than the injected region manager and logger.
 */
using System;
using ElraVio.Vcp.Config;
using ElraVio.Vcp.Services;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace ElraVio.Vcp.ViewModels
{
    public class GuideViewModel : BindableBase
    {
        private IRegionManager _regionManager;
        private ILoggerService _logger;

        public DelegateCommand NextCommand { get; private set; }

        public GuideViewModel(IRegionManager regionMgr, ILoggerService loggerService)
        {
            _regionManager = regionMgr;
            _logger = loggerService;
            NextCommand = new DelegateCommand(OpenNextView);
        }
        private void OpenNextView()
        {
            _logger.Logger.Info("Opening next view");

            _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri("RecommendationsView", UriKind.Relative));

        }
    }
}
