using Installer.Core.Models.Enums;
using Installer.MVVM.Common;
using System.Collections.Generic;
using System.Windows.Input;

namespace Installer.Utilities.ExceptionViewManager.Loaders;

/// <summary>
/// Exception view loader for failed fresh installation.
/// </summary>
[ExceptionViewLoader(HandledExceptionType.FreshInstallationFailed)]
public class FreshInstallationFailed : IExceptionViewLoader
{
    /// <summary>
    /// Gets the header text for the exception view.
    /// </summary>
    public string Header => Core.Resources.Languages.Lang.ExceptionView_FreshInstallationFailedHeader;
    
    /// <summary>
    /// Gets the description text for the exception view.
    /// </summary>
    public string Description => Core.Resources.Languages.Lang.ExceptionView_FreshInstallationFailedDescription;
    
    /// <summary>
    /// Gets the dictionary of buttons and their corresponding commands.
    /// </summary>
    public Dictionary<string, ICommand> Buttons => new Dictionary<string, ICommand>
                                                   {
                                                       {
                                                           Core.Resources.Languages.Lang.Common_OkLabel,
                                                           new RelayCommand(() => AppShutdownManager.CloseApp(cleanUp: true, exitCode: ExitCode))
                                                       },
                                                   };


    /// <summary>
    /// Gets the exit code for closing the application.
    /// </summary>
    public WinExitCodes ExitCode => WinExitCodes.ERROR;
}
