using Installer.Core.Models.Enums;
using Installer.MVVM.Common;
using System.Collections.Generic;
using System.Windows.Input;

namespace Installer.Utilities.ExceptionViewManager.Loaders;

/// <summary>
/// Exception view loader for extras whose digital signature is missing.
/// </summary>
[ExceptionViewLoader(HandledExceptionType.ExtrasDigitalSignatureError)]
public class ExtrasDigitalSignatureMissing : IExceptionViewLoader
{
    /// <summary>
    /// Gets the error header text.
    /// </summary>
    public string Header => Core.Resources.Languages.Lang.ExceptionView_ExtrasDigitalSignatureErrorHeader;
    
    /// <summary>
    /// Gets the error description text.
    /// </summary>
    public string Description => Core.Resources.Languages.Lang.ExceptionView_ExtrasDigitalSignatureErrorDescription;
    
    /// <summary>
    /// Gets the dictionary of buttons to display with the error.
    /// </summary>
    public Dictionary<string, ICommand> Buttons => new Dictionary<string, ICommand>
                                                   {
                                                       {
                                                           Core.Resources.Languages.Lang.Common_OkLabel,
                                                           new RelayCommand(() => AppShutdownManager.CloseApp(cleanUp: true, exitCode: ExitCode))
                                                       },
                                                   };

    /// <summary>
    /// Gets the exit code associated with this error.
    /// </summary>
    public WinExitCodes ExitCode => WinExitCodes.EXTRAS_DIGITAL_SIGNATURE_MISSING;
}
