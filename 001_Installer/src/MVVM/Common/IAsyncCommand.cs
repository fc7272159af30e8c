using System.Threading.Tasks;
using System.Windows.Input;

namespace Installer.MVVM.Common
{
    /// <summary>
    /// Parameterless overloads beside ICommand's object-parameter ones. ExecuteAsync lets callers
    /// await the work.
    /// </summary>
    public interface IAsyncCommand : ICommand
    {
        // Can execute checks
        bool CanExecute();

        // Async execution
        Task ExecuteAsync();
    }
}
