using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Installer.Core.Utilities.Logging;
using Installer.Models.Extensions;

namespace Installer.MVVM.Common
{
    /// <summary>
    /// AsyncCommand is an ICommand that can be called in the UI and also exposes a method for calling from other UI independent code.
    /// If you want to create a command that has no parameter, there is an AsyncCommand without parameter.
    /// The AsyncCommand exposes a public method ExecuteAsync that can be called from the UI independent code through an awaitable action.
    /// AsyncCommand can only be executed once a time. Even multiple calls of the ExecuteAsync method only execute the command once.
    /// </summary>
    public sealed class AsyncCommand<T> : IAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;
        private readonly IExceptionHandler _exceptionHandler;
        /// <summary>
        /// True while a run is in progress, whatever the parameter; see ExecuteAsync.
        /// </summary>
        private bool _isTaskWorking;

        public event EventHandler CanExecuteChanged;

        public AsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, IExceptionHandler errorHandler = null)
        {
            _execute = execute;
            _canExecute = canExecute;
            _exceptionHandler = errorHandler;
        }
        
        public void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A call made while a run is in progress is skipped; a CanExecuteChanged is still raised
        /// afterwards.
        /// </summary>
        public async Task ExecuteAsync(T param)
        {
            if (CanExecute(param))
            {
                try
                {
                    _isTaskWorking = true;
#pragma warning disable CS8602 // Dereference of a possibly null reference.
                    await _execute.Invoke(param);
#pragma warning restore CS8602 // Dereference of a possibly null reference.
                }
                finally
                {
                    _isTaskWorking = false;
                }
            }

            OnCanExecuteChanged();
        }
        
        public bool CanExecute(T param) => !_isTaskWorking && (_canExecute?.Invoke(param) ?? true);

        /// <summary>
        /// The cast throws InvalidCastException when the bound parameter is not a T; null only
        /// works when T is nullable.
        /// </summary>
        void ICommand.Execute(object parameter) => ExecuteAsync((T)parameter).FireAndForgetSafeAsync(_exceptionHandler);
        bool ICommand.CanExecute(object parameter) => CanExecute((T)parameter);
    }
}
