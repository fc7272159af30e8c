/*
 * Maps HandledExceptionType.RepairFailed to a localized header and description and a one-button
 * dictionary for the exception view.
 */
namespace Installer.Utilities.ExceptionViewManager.Loaders
{
    #region Imports

    using Core.Models.Enums;
    using Core.Resources.Languages;
    using MVVM.Common;
    using System.Collections.Generic;
    using System.Windows.Input;

    #endregion Imports

    /// <summary>
    /// Shown when a repair fails; like failed installs and uninstalls, it closes with the general
    /// error code.
    /// </summary>
    [ExceptionViewLoader(HandledExceptionType.RepairFailed)]
    public class RepairFailed : IExceptionViewLoader
    {
        #region Properties

        public string Header => Lang.ExceptionView_RepairFailedHeader;
        public string Description => Lang.ExceptionView_RepairFailedDescription;

        /// <summary>
        /// Rebuilt on every read, so callers get a new RelayCommand each time; OK passes true and
        /// ExitCode to AppShutdownManager.CloseApp.
        /// </summary>
        public Dictionary<string, ICommand> Buttons => new()
        {
            [Lang.Common_OkLabel] = new RelayCommand
            (
                delegate
                {
                    AppShutdownManager.CloseApp(true, ExitCode);
                }
            )
        };

        /// <summary>
        /// The button's delegate reads this property when it is pressed, so the two stay in step.
        /// </summary>
        public WinExitCodes ExitCode => WinExitCodes.ERROR;

        #endregion Properties
    }
}
