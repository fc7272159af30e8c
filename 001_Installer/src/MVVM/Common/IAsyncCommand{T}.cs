/*
 * This command contract takes a typed parameter for both the availability check and the
 * asynchronous execution, and the in modifier makes T contravariant.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace Installer.MVVM.Common
{
    public interface IAsyncCommand<in T> : ICommand
    {
        // Can execute checks
        bool CanExecute(T param);

        // Async execution
        Task ExecuteAsync(T param);
    }
}
