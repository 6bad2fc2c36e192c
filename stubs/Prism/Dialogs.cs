// Stand-in for Prism.Services.Dialogs (Prism is not served by the registry): shows a registered
// dialog view in a window, modeless (Show) or modal (ShowDialog), styled by the view's Dialog.WindowStyle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Prism.Ioc;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Services.Dialogs")]

namespace Prism.Services.Dialogs
{
    public enum ButtonResult
    {
        None,
        OK,
        Cancel
    }

    public interface IDialogResult
    {
        ButtonResult Result { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult(ButtonResult result = ButtonResult.None)
        {
            Result = result;
        }

        public ButtonResult Result { get; }
    }

    public interface IDialogParameters
    {
        bool ContainsKey(string key);

        T GetValue<T>(string key);
    }

    /// <summary>Parameters given as "key=value&amp;key=value"; values convert to the type asked for.</summary>
    public class DialogParameters : IDialogParameters
    {
        private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();

        public DialogParameters(string query = "")
        {
            // Values are taken as written, with no URL decoding, unlike Prism's parameters, which
            // unescape query values.
            foreach (var pair in (query ?? "").Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                _parameters[parts[0]] = parts.Length > 1 ? parts[1] : "";
            }
        }

        public bool ContainsKey(string key) => _parameters.ContainsKey(key);

        public T GetValue<T>(string key)
            => _parameters.TryGetValue(key, out var value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.CurrentCulture) : default(T);
    }

    public interface IDialogAware
    {
        string Title { get; }

        event Action<IDialogResult> RequestClose;

        bool CanCloseDialog();

        void OnDialogClosed();

        void OnDialogOpened(IDialogParameters parameters);
    }

    public interface IDialogService
    {
        void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback);

        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    public static class Dialog
    {
        /// <summary>The style of the window that shows the dialog view it is set on.</summary>
        public static readonly DependencyProperty WindowStyleProperty =
            DependencyProperty.RegisterAttached("WindowStyle", typeof(Style), typeof(Dialog));

        public static Style GetWindowStyle(DependencyObject obj) => (Style)obj.GetValue(WindowStyleProperty);

        public static void SetWindowStyle(DependencyObject obj, Style value) => obj.SetValue(WindowStyleProperty, value);
    }

    public class DialogService : IDialogService
    {
        private readonly IContainerExtension _container;

        public DialogService(IContainerExtension container)
        {
            _container = container;
        }

        public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback)
            => ShowWindow(name, parameters, callback, false);

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
            => ShowWindow(name, parameters, callback, true);

        private void ShowWindow(string name, IDialogParameters parameters, Action<IDialogResult> callback, bool modal)
        {
            // The view is resolved by name as a plain object, and its DataContext must already be
            // the IDialogAware view model, or the casts throw. Prism instead hosts the view in a
            // registered dialog window.
            var view = (FrameworkElement)_container.Resolve(typeof(object), name);
            var dialog = (IDialogAware)view.DataContext;
            var window = new Window
            {
                Style = Dialog.GetWindowStyle(view),
                Content = view,
                DataContext = dialog,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            window.SetBinding(Window.TitleProperty, new Binding(nameof(IDialogAware.Title)));
            // The owner is the main window, and only when that window is visible, while Prism
            // picks the active window.
            var owner = Application.Current.MainWindow;
            if (owner != null && owner.IsVisible)
            {
                window.Owner = owner;
            }

            IDialogResult result = null;
            Action<IDialogResult> requestClose = r =>
            {
                result = r;
                window.Close();
            };
            dialog.RequestClose += requestClose;
            window.Closing += (s, e) => e.Cancel = !dialog.CanCloseDialog();
            window.Closed += (s, e) =>
            {
                dialog.RequestClose -= requestClose;
                dialog.OnDialogClosed();
                callback?.Invoke(result ?? new DialogResult());
            };

            dialog.OnDialogOpened(parameters);
            if (modal)
            {
                window.ShowDialog();
            }
            else
            {
                window.Show();
            }
        }
    }
}
