using Installer.Core.Models.Enums;
using Installer.Utilities.CommandLineArgsParser;
using System.Threading.Tasks;

namespace Installer.Utilities.SpecialModeSelector.Modes
{
    /// <summary>
    /// Help mode implementation.
    /// </summary>
    public class HelpMode : IMode
    {
        /// <summary>
        /// Indicates that the mode should be executed.
        /// </summary>
        public bool MustBeExecuted => SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches?.Help ?? false;

        /// <summary>
        /// Indicates that the mode needs a graphical user interface.
        /// </summary>
        public bool NeedsUI => false;

        /// <summary>
        /// Indicates that the mode needs an automatic closing after execution.
        /// </summary>
        public bool AfterExecutionNeedsClosing => true;

        /// <summary>
        /// The log message that will be used on start of execution of the mode.
        /// </summary>
        public string LogOnStartMessage => @"Help mode has been started.";

        /// <summary>
        /// The log message that will be used on successful execution of the mode.
        /// </summary>
        public string LogOnSuccessMessage => @"Help mode has been successfuly completed.";

        /// <summary>
        /// The log message that will be used on failure of execution of the mode.
        /// </summary>
        public string LogOnFailureMessage => @"Help mode failed.";

        /// <summary>
        /// Writes help (application usage description) to console.
        /// </summary>
        /// <returns>Always returns 0 (success).</returns>
        public Task<WinExitCodes> ExecuteModeAsync()
        {
            // The help text is written on a thread-pool thread, so the caller's thread is not
            // blocked while it prints.
            return Task.Run(() =>
            {
                // Help output goes through the parser utility, so the usage text stays in step
                // with the switches the parser defines.
                SingletonBase<ArgsParserUtility>.Instance.DisplayHelp();
                // Help never reports failure. Any exception from DisplayHelp surfaces through the
                // returned task rather than as an exit code.
                return WinExitCodes.SUCCESS;
            });
        }
    }
}
