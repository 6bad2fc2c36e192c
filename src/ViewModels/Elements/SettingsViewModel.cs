/*
 * Opens the Settings dialog without blocking: Show is non-modal, with empty parameters and a close
 * callback that does nothing.
 */
using Prism.Commands;
using Prism.Services.Dialogs;

namespace ElraVio.Vcp.ViewModels.Elements
{
    /// <summary>
    /// Settings button View Model
    /// </summary>
    public class SettingsViewModel : Prism.Mvvm.BindableBase
    {
        private readonly IDialogService _dialogService;
	    public DelegateCommand SettingsCommand { get; set; }

	    public SettingsViewModel(IDialogService dialogService)
        {
            _dialogService = dialogService;
            SettingsCommand = new DelegateCommand(DialogOpen);
        }

        private void DialogOpen()
        {
            _dialogService.Show("SettingsDialog", new DialogParameters(""), r => {});
        }
    }
}
