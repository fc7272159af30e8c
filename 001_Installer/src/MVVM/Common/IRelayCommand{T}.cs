/*
 * Synchronous ICommand contract that takes a typed parameter, with T contravariant.
 */
using System.Windows.Input;

namespace Installer.MVVM.Common
{
    public interface IRelayCommand<in T> : ICommand
    {
        // Can execute checks
        bool CanExecute(T parameter);

        // Execution
        void Execute(T parameter);
    }
}
