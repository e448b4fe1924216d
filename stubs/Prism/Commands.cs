// Stand-in for Prism 4's Microsoft.Practices.Prism.Commands.DelegateCommand<T>: an ICommand that
// calls the given delegates.
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _ExecuteMethod;
        private readonly Func<T, bool> _CanExecuteMethod;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, null)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _ExecuteMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _CanExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(T parameter)
        {
            return _CanExecuteMethod == null || _CanExecuteMethod(parameter);
        }

        public void Execute(T parameter)
        {
            _ExecuteMethod(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute((T)parameter);
        }

        void ICommand.Execute(object parameter)
        {
            Execute((T)parameter);
        }
    }
}
