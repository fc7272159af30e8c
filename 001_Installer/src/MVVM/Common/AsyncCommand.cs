using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Installer.Core.Utilities.Logging;
using Installer.Models.Extensions;

namespace Installer.MVVM.Common
{
    /// <summary>
    /// AsyncCommand is an ICommand that can be called in the UI and also exposes a method for calling from other UI independent code.
    /// If you want to create a command that has a parameter, there is an AsyncCommand of type T.
    /// The AsyncCommand exposes a public method ExecuteAsync that can be called from the UI independent code through an awaitable action.
    /// AsyncCommand can only be executed once a time. Even multiple calls of the ExecuteAsync method only execute the command once.
    /// </summary>
    public sealed class AsyncCommand : IAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;
        private readonly IExceptionHandler _exceptionHandler;
        /// <summary>
        /// Set while the command runs so CanExecute turns false, which stops overlapping runs from
        /// the UI or from ExecuteAsync.
        /// </summary>
        private bool _isTaskWorking;

        public event EventHandler CanExecuteChanged;

        public AsyncCommand(
            Func<Task> execute,
            Func<bool> canExecute = null,
            IExceptionHandler exceptionHandler = null)
        {
            _execute = execute;
            _canExecute = canExecute;
            _exceptionHandler = exceptionHandler;
        }

        /// <summary>
        /// Call update to enable the button state
        /// </summary>
        public void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        [DebuggerStepThrough]
        public bool CanExecute() => !_isTaskWorking && (_canExecute?.Invoke() ?? true);
        bool ICommand.CanExecute(object parameter) => CanExecute();

        /// <summary>
        /// A call made while a run is in progress does nothing and only raises CanExecuteChanged.
        /// Exceptions from the action reach the awaiting caller.
        /// </summary>
        public async Task ExecuteAsync()
        {
            if (CanExecute())
            {
                try
                {
                    // Controls bound to the command see the busy state only after
                    // CanExecuteChanged is raised.
                    _isTaskWorking = true;
#pragma warning disable CS8602 // Dereference of a possibly null reference.
                    await _execute.Invoke();
#pragma warning restore CS8602 // Dereference of a possibly null reference.
                }
                finally
                {
                    _isTaskWorking = false;
                }
            }
            // Raised after the run so bound controls enable again.
            OnCanExecuteChanged();
        }

        void ICommand.Execute(object parameter)
        {
            // Exceptions are passed to the given handler instead of being lost, because
            // ICommand.Execute cannot be awaited.
            ExecuteAsync().FireAndForgetSafeAsync(_exceptionHandler);
        }
    }
}
