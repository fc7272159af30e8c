/*
 * Gives the exception view the header, description and single OK button for
 * HandledExceptionType.RebootRequired.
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

    [ExceptionViewLoader(HandledExceptionType.RebootRequired)]
    public class RebootRequired : IExceptionViewLoader
    {
        #region Properties

        public string Header => Lang.ExceptionView_RebootRequiredHeader;
        public string Description => Lang.ExceptionView_RebootRequiredDescription;

        /// <summary>
        /// Each read creates a new dictionary; OK calls AppShutdownManager.CloseApp(true,
        /// ExitCode).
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
        /// Closes with REBOOT_REQUIRED, a different value from the REBOOTING_SYSTEM used by the
        /// legacy driver update warning.
        /// </summary>
        public WinExitCodes ExitCode => WinExitCodes.REBOOT_REQUIRED;

        #endregion Properties
    }
}
