using Installer.Core.Models.Enums;
using Installer.MVVM.Common;
using System.Collections.Generic;
using System.Windows.Input;

namespace Installer.Utilities.ExceptionViewManager.Loaders;

/// <summary>
/// Exception view loader for legacy DCH driver update error.
/// </summary>
[ExceptionViewLoader(HandledExceptionType.DriverLegacy4IdToDchError)]
public class Legacy4IdToDch2IdDriverUpdateError : IExceptionViewLoader
{
    /// <summary>
    /// Gets the header text for the error.
    /// </summary>
    public string Header => Core.Resources.Languages.Lang.ExceptionView_Legacy4IDToDCH2IDDriverUpdateErrorHeader;
    
    /// <summary>
    /// Gets the description text for the error.
    /// </summary>
    public string Description => Core.Resources.Languages.Lang.ExceptionView_Legacy4IDToDCH2IDDriverUpdateErrorDescription;
    
    /// <summary>
    /// Gets the dictionary of buttons and their corresponding commands.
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
