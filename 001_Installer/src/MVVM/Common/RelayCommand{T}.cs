/*
 * Parameterized counterpart of RelayCommand: the typed Execute runs the action only when the
 * predicate allows it, and the ICommand members cast the untyped parameter to T before delegating.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace Installer.MVVM.Common
{
    public sealed class RelayCommand<T> : IRelayCommand<T>
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        /// <summary>
        /// Forwarded to CommandManager.RequerySuggested, so WPF decides when bound controls
        /// re-query CanExecute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public RelayCommand(Action<T> execute) : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
                _execute(parameter);
        }

        public bool CanExecute(T parameter) => _canExecute == null || _canExecute(parameter);

        /// <summary>
        /// A null parameter for a value-type T returns false instead of unboxing null: with T = int
        /// and parameter null, default(int) == null is false, so the predicate is never called.
        /// Without a predicate the result is true whatever the parameter.
        /// </summary>
        bool ICommand.CanExecute(object parameter) => _canExecute == null || ((parameter != null || default(T) == null) && _canExecute((T)parameter));
        void ICommand.Execute(object parameter) => _execute((T)parameter);
    }
}
