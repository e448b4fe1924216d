// Stand-in for Prism 4's Microsoft.Practices.Prism.Commands.DelegateCommand<T>: an ICommand that
// calls the given delegate.
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _ExecuteMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            _ExecuteMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        /// <summary>
        /// Handlers are ignored here, unlike Prism, whose RaiseCanExecuteChanged calls them.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        bool ICommand.CanExecute(object parameter)
        {
            return true;
        }

        void ICommand.Execute(object parameter)
        {
            _ExecuteMethod((T)parameter);
        }
    }
}
