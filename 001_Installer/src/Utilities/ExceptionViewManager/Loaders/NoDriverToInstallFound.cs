/*
 * Supplies the exception view's header, description, OK button and exit code for
 * HandledExceptionType.NoDriverToInstallFound.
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

    [ExceptionViewLoader(HandledExceptionType.NoDriverToInstallFound)]
    public class NoDriverToInstallFound : IExceptionViewLoader
    {
        #region Properties

        public string Header => Lang.ExceptionView_ProperDriverToInstallNotFoundHeader;
        public string Description => Lang.ExceptionView_ProperDriverToInstallNotFoundDescription;

        /// <summary>
        /// Rebuilt on each read; OK closes the app through AppShutdownManager.CloseApp with true
        /// and this loader's ExitCode.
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
        /// Shares DRIVER_FILE_NOT_FOUND with NoDriverToUninstallFound, so the exit code alone does
        /// not tell the two cases apart.
        /// </summary>
        public WinExitCodes ExitCode => WinExitCodes.DRIVER_FILE_NOT_FOUND;

        #endregion Properties
    }
}
