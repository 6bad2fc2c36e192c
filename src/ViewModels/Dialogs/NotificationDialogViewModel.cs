/*
 * Shows a plain message dialog through Prism's dialog service, with a message and optional size
 * read from the dialog parameters when it opens. The host closes the dialog when RequestClose is
 * raised, either by CloseDialogCommand or by a direct RaiseRequestClose call.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;

namespace ElraVio.Vcp.ViewModels.Dialogs
{
    /// <summary>
    /// Dialog view model used to show any simple message with no buttons associated
    /// </summary>
    /// <seealso cref="Prism.Mvvm.BindableBase" />
    /// <seealso cref="Prism.Services.Dialogs.IDialogAware" />
    public class NotificationDialogViewModel : BindableBase, IDialogAware
    {
        private string _message;
        public string Title { get; set; }

        public event Action<IDialogResult> RequestClose;

        public DelegateCommand<string> CloseDialogCommand { get; set; }

        /// <summary>
        /// Default size, kept when the opener passes no "width" or "height" entry.
        /// </summary>
        private int _width = 300;
        private int _height = 150;

        public NotificationDialogViewModel()
        {
            CloseDialogCommand = new DelegateCommand<string>(CloseDialog);
        }

        /// <summary>
        /// Maps the command parameter to a result case-insensitively: "True" or "true" gives OK,
        /// "false" gives Cancel, and null or any other text gives None. The result always goes out
        /// through RaiseRequestClose.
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
            // With no subscriber, nothing happens and the dialog stays open.
            RequestClose?.Invoke(dialogResult);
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

        public int Width 
        {
            get => _width;
            set => SetProperty(ref _width, value); 
        }

        public int Height 
        {
            get => _height;
            set => SetProperty(ref _height, value);
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // Width and Height are replaced only when their keys are present, so for example
            // "message=Hi&width=400" gives a 400 by 150 dialog.
            Message = parameters.GetValue<string>("message");
            if (parameters.ContainsKey("width"))
            {
                Width = parameters.GetValue<int>("width");
            }
            if (parameters.ContainsKey("height"))
            {
                Height = parameters.GetValue<int>("height");
            }
        }
    }
}
