/*
 * Maps HandledExceptionType.UninstallationFailed to a localized header and description plus a
 * button dictionary for the exception view.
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
    /// Shown when uninstall fails; the button uses the Close label and closes with the general
    /// error code.
    /// </summary>
    [ExceptionViewLoader(HandledExceptionType.UninstallationFailed)]
    public class UninstallationFailed : IExceptionViewLoader
    {
        #region Properties

        /// <summary>
        /// A new dictionary is created on each read; its only entry is keyed by the localized
        /// label, and its command calls AppShutdownManager.CloseApp(true, ExitCode).
        /// </summary>
        public Dictionary<string, ICommand> Buttons => new()
        {
            [Lang.Common_CloseLabel] = new RelayCommand
            (
                delegate
                {
                    AppShutdownManager.CloseApp(true, ExitCode);
                }
            )
        };

        /// <summary>
        /// Header and Description are plain lookups into the Lang resources.
        /// </summary>
        public string Header => Lang.ExceptionView_UninstallationFailedHeader;
        public string Description => Lang.ExceptionView_UninstallationFailedDescription;

        public WinExitCodes ExitCode => WinExitCodes.ERROR;

        #endregion Properties
    }
}
