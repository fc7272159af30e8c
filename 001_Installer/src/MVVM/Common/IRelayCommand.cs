/*
 * Synchronous ICommand contract with parameterless overloads for checking availability and
 * executing.
 */
using System.Windows.Input;

namespace Installer.MVVM.Common
{
    public interface IRelayCommand : ICommand
    {
        // Can execute checks
        bool CanExecute();

        // Execution
        void Execute();
    }
}
