/*
 * Supplies the exception view's content for HandledExceptionType.NoDriverToUninstallFound: a
 * localized header and description, one OK button, and the exit code the app closes with.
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

    [ExceptionViewLoader(HandledExceptionType.NoDriverToUninstallFound)]
    public class NoDriverToUninstallFound : IExceptionViewLoader
    {
        #region Properties

        /// <summary>
        /// Declared before Header here, but member order has no effect; each read yields a fresh
        /// dictionary whose OK command calls CloseApp(true, ExitCode).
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

        public string Header => Lang.ExceptionView_ProperDriverToUninstallNotFoundHeader;
        public string Description => Lang.ExceptionView_ProperDriverToUninstallNotFoundDescription;

        public WinExitCodes ExitCode => WinExitCodes.DRIVER_FILE_NOT_FOUND;

        #endregion Properties
    }
}
