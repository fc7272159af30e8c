/*
 * Maps HandledExceptionType.WrongOperatingSystem to a localized header and description and a
 * single OK button for the exception view.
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
    /// Shown on an unsupported operating system; shares the platform-unsupported exit code with
    /// WrongPlatform.
    /// </summary>
    [ExceptionViewLoader(HandledExceptionType.WrongOperatingSystem)]
    public class WrongOperatingSystem : IExceptionViewLoader
    {
        #region Properties

        public string Header => Lang.ExceptionView_WrongOperatingSystemHeader;
        public string Description => Lang.ExceptionView_WrongOperatingSystemDescription;

        /// <summary>
        /// Unlike WrongPlatform, there is no second button; each read builds a fresh dictionary
        /// whose OK command calls AppShutdownManager.CloseApp(true, ExitCode).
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
        /// The button's delegate reads this value at click time.
        /// </summary>
        public WinExitCodes ExitCode => WinExitCodes.PLATFORM_UNSUPPORTED;

        #endregion Properties
    }
}
