using Installer.Core.Models.Enums;
using Installer.Helpers;
using Installer.MVVM.Common;
using System.Collections.Generic;
using System.Windows.Input;

namespace Installer.Utilities.ExceptionViewManager.Loaders;

/// <summary>
/// Exception view loader for when a driver type downgrade fails.
/// </summary>
[ExceptionViewLoader(HandledExceptionType.DriverTypeDowngradeError)]
public class DowngradeDriverTypeFailed : IExceptionViewLoader
{
    /// <summary>
    /// Gets the header text for the error.
    /// </summary>
    public string Header => Core.Resources.Languages.Lang.ExceptionView_DriverTypeDowngradeFailedHeader;

    /// <summary>
    /// Gets the description text for the error.
    /// </summary>
    public string Description => Core.Resources.Languages.Lang.ExceptionView_DriverTypeDowngradeFailedDescription;

    /// <summary>
    /// Gets the dictionary of buttons with their labels and corresponding commands.
    /// </summary>
    public Dictionary<string, ICommand> Buttons => new Dictionary<string, ICommand>
                                                   {
                                                       {
                                                           Core.Resources.Languages.Lang.InventedName_IntelGraphicsDchDriversLabel,
                                                           new RelayCommand(() => GeneralHelpers.OpenLinkInBrowser(Core.Resources.Languages.Lang.Link_IntelGraphicsDchDrivers))
                                                       },
                                                       {
                                                           Core.Resources.Languages.Lang.Common_CloseLabel,
                                                           new RelayCommand(() => AppShutdownManager.CloseApp(cleanUp: true, exitCode: ExitCode))
                                                       },
                                                   };

    /// <summary>
    /// Gets the exit code associated with the error.
    /// </summary>
    public WinExitCodes ExitCode => WinExitCodes.ERROR;
}
