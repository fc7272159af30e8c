/*
 * Flags in this contract say whether a mode must run, needs UI and closes the app afterwards.
 * Three messages are logged on start, success and failure, and ExecuteModeAsync returns the
 * resulting WinExitCodes value.
 */
using System.Threading.Tasks;
using Installer.Core.Models.Enums;

namespace Installer.Utilities.SpecialModeSelector.Modes
{
    // General interface for CommandLineArgsParser modes
    public interface IMode
    {
        bool MustBeExecuted { get; }

        bool NeedsUI { get; }

        bool AfterExecutionNeedsClosing { get; }

        string LogOnStartMessage { get; }

        string LogOnSuccessMessage { get; }

        string LogOnFailureMessage { get; }

        Task<WinExitCodes> ExecuteModeAsync();
    }
}
