/*
 * Runs the special mode selected by the AutoInstallMode switch. The switch value holds an
 * operation and a stage, split by a constant separator. The operation part becomes a
 * DeviceOperationType, and the stage part decides the action: show a completion summary, show an
 * error summary, or hand over to PassiveMode to run the installation. Both parts are re-read from
 * the parsed switches, with quotes stripped, on every access.
 */
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using Installer.Utilities.CommandLineArgsParser;
using Installer.ViewModels;
using Installer.ViewModels.InstallerStages;
using Installer.Views;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Installer.Utilities.SpecialModeSelector.Modes
{
    public class AutoInstallMode : IMode
    {
        /// <summary>
        /// Reads ParsedSwitches without a null check, so the switches have to be parsed before the
        /// modes are queried.
        /// </summary>
        public bool MustBeExecuted => SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches.AutoInstallMode != null;

        /// <summary>
        /// With NeedsUI true, the selector shows the start window first. With
        /// AfterExecutionNeedsClosing false, it does not close the app after this mode returns.
        /// </summary>
        public bool NeedsUI => true;

        public bool AfterExecutionNeedsClosing => false;

        public string LogOnStartMessage => "AutoInstall mode has been started.";

        public string LogOnSuccessMessage => "AutoInstall mode has been successfuly completed.";

        public string LogOnFailureMessage => "AutoInstall mode failed.";

        /// <summary>
        /// Takes the text before the first separator, removes every double quote, and maps the
        /// result to an operation. It is null when the switch is absent or the text is unknown.
        /// Example: a quoted Update constant followed by a separator and a stage gives
        /// DeviceOperationType.Update, since the comparison ignores case.
        /// </summary>
        private static DeviceOperationType? InstallationOperation => ConvertToDeviceOperationType(SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches.AutoInstallMode
            ?.Split(Constants.AutoInstallMode_SplitSeparator)
            .FirstOrDefault()
            ?.Replace("\"", String.Empty, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Takes the second part the same way. It stays null when there is no separator, and it is
        /// compared with the stage constants using case-sensitive string equality.
        /// </summary>
        private static string InstallationStage => SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches.AutoInstallMode
            ?.Split(Constants.AutoInstallMode_SplitSeparator)
            .ElementAtOrDefault(1)
            ?.Replace("\"", String.Empty, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Completed and Failed stages show a summary screen and return Success. StartInstallation
        /// delegates to a new PassiveMode. Any other stage, an unknown operation or an exception
        /// returns ERROR.
        /// </summary>
        public async Task<WinExitCodes> ExecuteModeAsync()
        {
            try
            {
                // Every read of InstallationOperation, including the .Value reads below, parses
                // the switch again.
                if (InstallationOperation != null)
                {
                    if (InstallationStage == Constants.AutoInstallMode_InstallationStage_Completed)
                    {
                        await DisplayInstallationSummaryViewAsync(new DriverMainOperationCompleteViewModel(InstallationOperation.Value, false)).ConfigureAwait(true);
                        return WinExitCodes.SUCCESS;
                    }
                    else if (InstallationStage == Constants.AutoInstallMode_InstallationStage_Failed)
                    {
                        await DisplayInstallationSummaryViewAsync(new DriverMainOperationErrorsViewModel(InstallationOperation.Value)).ConfigureAwait(true);
                        return WinExitCodes.SUCCESS;
                    }
                    else if (InstallationStage == Constants.AutoInstallMode_InstallationStage_StartInstallation)
                    {
                        // PassiveMode is disposed when the using block ends, after its own run has
                        // returned its exit code.
                        using (var passiveMode = new PassiveMode())
                        {
                            return await passiveMode.ExecuteModeAsync().ConfigureAwait(true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while executing automatic installation mode.");
            }

            return WinExitCodes.ERROR;
        }

        /// <summary>
        /// Compares the input, ignoring case, with the three operation constants. An unmatched
        /// non-null string is logged as an error and gives null; a null input also gives null but
        /// is not logged.
        /// </summary>
        private static DeviceOperationType? ConvertToDeviceOperationType(string deviceOperationStr)
        {
            if (deviceOperationStr == null)
            {
                return null;
            }
            else if (deviceOperationStr.Equals(Constants.AutoInstallMode_InstallationType_Update, StringComparison.OrdinalIgnoreCase))
            {
                return DeviceOperationType.Update;
            }
            else if (deviceOperationStr.Equals(Constants.AutoInstallMode_InstallationType_StartOver, StringComparison.OrdinalIgnoreCase))
            {
                return DeviceOperationType.StartOver;
            }
            else if (deviceOperationStr.Equals(Constants.AutoInstallMode_InstallationType_Uninstall, StringComparison.OrdinalIgnoreCase))
            {
                return DeviceOperationType.Uninstallation;
            }

            Logger.Error("The specified deviceOperationStr is not handled.");
            return null;
        }

        private static async Task DisplayInstallationSummaryViewAsync(BaseViewModel resultViewModel)
        {
            // The main window's DataContext is set to the shared MainWindowViewModel before the
            // stage is displayed, so the stage appears in that window.
            App.InstallerMainWindow.DataContext = SingletonBase<MainWindowViewModel>.Instance;
            await SingletonBase<MainWindowViewModel>.Instance.DisplayStageAsync(resultViewModel).ConfigureAwait(true);

            App.InstallerMainWindow.Show();

            // Close all windows which are not active.
            Application.Current.Windows.OfType<Window>()
                .Where(x => x.IsActive == false)
                .ToList()
                .ForEach(win => win?.Close());
        }
    }
}
