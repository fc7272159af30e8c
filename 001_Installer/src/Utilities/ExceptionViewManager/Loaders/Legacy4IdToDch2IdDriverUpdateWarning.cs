/*
 * Supplies the exception view's content for HandledExceptionType.DriverLegacy4IdToDchWarning: a
 * localized header and description plus a single Close button.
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

    [ExceptionViewLoader(HandledExceptionType.DriverLegacy4IdToDchWarning)]
    public class Legacy4IdToDch2IdDriverUpdateWarning : IExceptionViewLoader
    {
        #region Properties

        public string Header => Lang.ExceptionView_Legacy4IDToDCH2IDDriverUpdateWarningHeader;
        public string Description => Lang.ExceptionView_Legacy4IDToDCH2IDDriverUpdateWarningDescription;

        /// <summary>
        /// A new dictionary and command are built on every read; the button ends the app through
        /// AppShutdownManager.CloseApp, passing true and ExitCode.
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
        /// Close reports REBOOTING_SYSTEM rather than an error code.
        /// </summary>
        public WinExitCodes ExitCode => WinExitCodes.REBOOTING_SYSTEM;

        #endregion Properties
    }
}
