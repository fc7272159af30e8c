using Installer.Core.Models.Enums;
using Installer.MVVM.Common;
using System.Collections.Generic;
using System.Windows.Input;

namespace Installer.Utilities.ExceptionViewManager.Loaders;

/// <summary>
/// Exception view loader for failed extras installation.
/// </summary>
[ExceptionViewLoader(HandledExceptionType.ExtrasComponentInstallationFailed)]
public class ExtrasInstallationFailed : IExceptionViewLoader
{
    /// <summary>
    /// Gets the header text for the error view.
    /// </summary>
    public string Header => Core.Resources.Languages.Lang.ExceptionView_ExtrasInstallationFailedHeader;

    /// <summary>
    /// Gets the description text for the error view.
    /// </summary>
    public string Description => Core.Resources.Languages.Lang.ExceptionView_ExtrasInstallationFailedDescription;

    /// <summary>
    /// Gets the dictionary of buttons and their corresponding commands for the error view.
    /// </summary>
    public Dictionary<string, ICommand> Buttons => new Dictionary<string, ICommand>
                                                   {
                                                       {
                                                           Core.Resources.Languages.Lang.Common_CloseLabel,
                                                           new RelayCommand(() => AppShutdownManager.CloseApp(cleanUp: true, exitCode: ExitCode))
                                                       },
                                                   };

    /// <summary>
    /// Gets the exit code for the error.
    /// </summary>
    public WinExitCodes ExitCode => WinExitCodes.ERROR;
}
