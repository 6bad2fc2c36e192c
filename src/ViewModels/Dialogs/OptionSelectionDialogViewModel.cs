/*
 * Asks the user to choose between two options in a modal dialog whose message, button captions and
 * optional title all come from the dialog parameters. The view binds to these properties and calls
 * CloseDialogCommand with "true" or "false". That choice is turned into an OK or Cancel result and
 * handed to the dialog service through RequestClose. An opener such as the update prompt then
 * reads that result in its callback.
 */
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;

namespace ElraVio.Vcp.ViewModels.Dialogs
{
    /// <summary>
    /// Dialog view model for Okay/Cancel options selection
    /// </summary>
    /// <seealso cref="Prism.Mvvm.BindableBase" />
    /// <seealso cref="Prism.Services.Dialogs.IDialogAware" />
    public class OptionSelectionDialogViewModel : BindableBase, IDialogAware
    {
		private string _title;
        private Visibility _titleVisibility;
		private string _message;
        private string _yesButtonText;
        private string _noButtonText;

        /// <summary>
        /// Setter raises the change notification every time, even when the value is unchanged.
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public event Action<IDialogResult> RequestClose;

        public DelegateCommand<string> CloseDialogCommand { get; set; }

        public OptionSelectionDialogViewModel()
        {
            CloseDialogCommand = new DelegateCommand<string>(CloseDialog);
        }

        /// <summary>
        /// Case-insensitive: "true" gives OK and "false" gives Cancel, while null or any other text
        /// gives None. A caller that tests for OK therefore treats None the same as Cancel.
        /// </summary>
        public virtual void CloseDialog(string parameter)
        {
            ButtonResult result = ButtonResult.None;
            if (parameter?.ToLower() == "true")
            {
                result = ButtonResult.OK;
            }
            else if (parameter?.ToLower() == "false")
            {
                result = ButtonResult.Cancel;
            }

            RaiseRequestClose(new DialogResult(result));
        }

        public virtual void RaiseRequestClose(IDialogResult dialogResult)
        {
            RequestClose?.Invoke(dialogResult);
        }

        /// <summary>
        /// Hides the title row when no title is passed, so the dialog does not show an empty
        /// header.
        /// </summary>
        public Visibility TitleVisibility 
        {
            get => _titleVisibility;
            set
            {
                _titleVisibility = value;
                RaisePropertyChanged(nameof(TitleVisibility));
            }
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {

        }

        public string Message
		{
			get { return _message; }
			set { SetProperty(ref _message, value); }
		}

        public string YesButtonText
        {
            get { return _yesButtonText; }
            set { SetProperty(ref _yesButtonText, value); }
        }

        public string NoButtonText
        {
            get { return _noButtonText; }
            set { SetProperty(ref _noButtonText, value); }
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            Message = parameters.GetValue<string>("message");
            // The "yes" and "no" keys carry the button captions, for example "Update" and "Not
            // now".
            YesButtonText = parameters.GetValue<string>("yes");
            NoButtonText = parameters.GetValue<string>("no");
            Title = parameters.GetValue<string>("title");
            // Both null (no "title" key) and an empty string collapse the title.
            if (string.IsNullOrEmpty(Title))
            {
                TitleVisibility = Visibility.Collapsed;
            }
            else
            {
                TitleVisibility = Visibility.Visible;
            }
        }
	}
}
