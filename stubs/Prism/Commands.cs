// Stand-in for Prism.Commands (Prism is not served by the registry).
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Handlers run on the calling thread, while Prism's command posts them to the
        /// synchronization context it was created on.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        protected abstract void Execute(object parameter);

        protected abstract bool CanExecute(object parameter);

        void ICommand.Execute(object parameter) => Execute(parameter);

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _executeMethod;
        private readonly Func<bool> _canExecuteMethod;

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod = null)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? (() => true);
        }

        public void Execute() => _executeMethod();

        public bool CanExecute() => _canExecuteMethod();

        protected override void Execute(object parameter) => Execute();

        protected override bool CanExecute(object parameter) => CanExecute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        public void Execute(T parameter) => _executeMethod(parameter);

        /// <summary>
        /// Always true, because this stub takes no canExecute delegate, unlike Prism's
        /// DelegateCommand&lt;T&gt;.
        /// </summary>
        public bool CanExecute(T parameter) => true;

        protected override void Execute(object parameter) => Execute((T)parameter);

        protected override bool CanExecute(object parameter) => CanExecute((T)parameter);
    }
}
