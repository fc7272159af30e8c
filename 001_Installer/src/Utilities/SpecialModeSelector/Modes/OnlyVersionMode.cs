using Installer.Core.Managers;
using Installer.Core.Models.Enums;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Utilities.CommandLineArgsParser;
using System;
using System.Threading.Tasks;

namespace Installer.Utilities.SpecialModeSelector.Modes
{
    /// <summary>
    /// Mode to list installer's inf file versions with the found device names.
    /// </summary>
    public class OnlyVersionMode : IMode
    {
        /// <summary>
        /// Indicates that the mode should be executed.
        /// </summary>
        public bool MustBeExecuted => SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches?.ShowVersion ?? false;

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
        public string LogOnStartMessage => @"OnlyVersion mode has been started.";

        /// <summary>
        /// The log message that will be used on successful execution of the mode.
        /// </summary>
        public string LogOnSuccessMessage => @"OnlyVersion mode has been successfuly completed.";

        /// <summary>
        /// The log message that will be used on failure of execution of the mode.
        /// </summary>
        public string LogOnFailureMessage => @"OnlyVersion mode failed.";

        /// <summary>
        /// Lists all installer's inf files with the found device names in the system (if any).
        /// </summary>
        public async Task<WinExitCodes> ExecuteModeAsync()
        {
            try
            {
                // The result is awaited as a shared property of the collection utility rather than
                // computed here, so this mode sees the same device list as other modes.
                var displayAndOtherDevicesSupportedByInstaller =
                    await DeviceDataBundlesCollectionUtility.DisplayAndOtherDevicesSupportedByInstaller;

                // A null list throws here and ends in the catch block with Error, not with the "no
                // devices" message.
                if (displayAndOtherDevicesSupportedByInstaller.Count == 0)
                {
                    ConsoleManager.WriteLine("There is not devices supported by the driver of the installer.", ConsoleColor.White, ConsoleColor.Black);
                    // The wait lets a user read the console before the mode closes, since
                    // AfterExecutionNeedsClosing is true. A caller running without an interactive
                    // console has to supply Enter input, or this line does not return.
                    ConsoleManager.WaitForEnterKey();

                    // Having no supported devices is reported with the same exit code that the
                    // extract mode uses when no drivers are found.
                    return WinExitCodes.DRIVER_FILE_NOT_FOUND;
                }

                foreach (var deviceDataBundle in displayAndOtherDevicesSupportedByInstaller)
                {
                    // Each line reads as "<device name> - <inf version>", with "Unknown device" or
                    // "NULL" filling in for a missing part.
                    ConsoleManager.WriteLine($"{deviceDataBundle?.Device?.DisplayName ?? "Unknown device"} - {deviceDataBundle?.MatchingInstallerInf?.Version?.ToString() ?? "NULL"}", ConsoleColor.White, ConsoleColor.Black);
                }

                ConsoleManager.WaitForEnterKey();

                return WinExitCodes.SUCCESS;
            }
            catch (Exception ex)
            {
                // Failures are only logged and not printed to the console, and in that case the
                // mode does not wait for Enter.
                Logger.Exception(ex);
            }

            return WinExitCodes.ERROR;
        }
    }
}
