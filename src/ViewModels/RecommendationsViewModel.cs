/*
 * Shows a recommendations screen whose only action, NextCommand, replaces the content region with
 * the start screen.
 */
using ElraVio.Vcp.Config;
using ElraVio.Vcp.Services;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;

namespace ElraVio.Vcp.ViewModels
{
    public class RecommendationsViewModel : BindableBase
    {
        private readonly ILoggerService _loggerService;
        private readonly IRegionManager _regionManager;
        public DelegateCommand NextCommand { get; }

        public RecommendationsViewModel(ILoggerService loggerService, IRegionManager regionManager)
        {
            _loggerService = loggerService;
            _regionManager = regionManager;
            NextCommand = new DelegateCommand(OpenNextView);
        }

        /// <summary>
        /// Navigates without parameters, so the start screen shows the QR provider instead of
        /// opening the file picker.
        /// </summary>
        private void OpenNextView()
        {
            _regionManager.RequestNavigate(Constants.Navigation.ContentRegion, new Uri("StartScreenView", UriKind.Relative));
        }
    }
}
