/*
 * Maps HandledExceptionType.InstallationFailed to a localized header and description plus a
 * one-button dictionary for the exception view.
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
    /// Shown when a normal install fails; the OK button closes with the general error code.
    /// </summary>
    [ExceptionViewLoader(HandledExceptionType.InstallationFailed)]
    public class NormalInstallationFailed : IExceptionViewLoader
    {
        #region Properties

        public string Header => Lang.ExceptionView_InstallationFailedHeader;
        public string Description => Lang.ExceptionView_InstallationFailedDescription;

        /// <summary>
        /// A new dictionary and RelayCommand are created on each read; pressing OK calls
        /// AppShutdownManager.CloseApp with true and ExitCode.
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
        /// RepairFailed and UninstallationFailed use the same ERROR value.
        /// </summary>
        public WinExitCodes ExitCode => WinExitCodes.ERROR;

        #endregion Properties
    }
}
