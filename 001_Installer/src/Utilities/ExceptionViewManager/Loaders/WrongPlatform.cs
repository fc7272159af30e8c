/*
 * Gives the exception view its content for HandledExceptionType.WrongPlatform: a header, a
 * description and two buttons, one that closes the app with PLATFORM_UNSUPPORTED and one that
 * opens a link.
 */
namespace Installer.Utilities.ExceptionViewManager.Loaders
{
    #region Imports

    using Core.Models.Enums;
    using Core.Resources.Languages;
    using Helpers;
    using MVVM.Common;
    using System.Collections.Generic;
    using System.Windows.Input;

    #endregion Imports

    [ExceptionViewLoader(HandledExceptionType.WrongPlatform)]
    public class WrongPlatform : IExceptionViewLoader
    {
        #region Properties

        public string Header => Lang.ExceptionView_WrongPlatformHeader;
        public string Description => Lang.ExceptionView_WrongPlatformDescription;

        /// <summary>
        /// Rebuilt on every read; the keys are localized labels, so if both labels were the same
        /// text, the second entry would replace the first.
        /// </summary>
        public Dictionary<string, ICommand> Buttons => new()
        {
            [Lang.Common_OkLabel] = new RelayCommand
            (
                delegate
                {
                    AppShutdownManager.CloseApp(true, ExitCode);
                }
            ),
            [Lang.ExceptionView_GoThereLabel] = new RelayCommand
            (
                delegate
                {
                    // Opens the link from the Lang resources and leaves the app running; only OK
                    // closes it.
                    GeneralHelpers.OpenLinkInBrowser(Lang.Link_IntelDownloadCenter);
                }
            )
        };

        public WinExitCodes ExitCode => WinExitCodes.PLATFORM_UNSUPPORTED;

        #endregion Properties
    }
}
