/*
 * Wraps a parameterless action and an optional guard as a WPF command; code can call CanExecute
 * and Execute directly, and WPF reaches the same delegates through the explicit ICommand members,
 * which ignore their parameter.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace Installer.MVVM.Common
{
    public class RelayCommand : IRelayCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// Handlers are forwarded to CommandManager.RequerySuggested, so WPF raises the event on
        /// its own re-query triggers and the class has no raise method.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentException(nameof(execute));
            _canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public bool CanExecute() => _canExecute == null || _canExecute();

        public void Execute() => _execute();

        bool ICommand.CanExecute(object parameter) => CanExecute();
        void ICommand.Execute(object parameter) => _execute();
    }
}
