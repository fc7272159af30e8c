using Installer.Core.Models.Enums;
using Installer.MVVM.Common;
using System.Collections.Generic;
using System.Windows.Input;

namespace Installer.Utilities.ExceptionViewManager.Loaders;

/// <summary>
/// Exception view loader for a missing driver digital signature.
/// </summary>
[ExceptionViewLoader(HandledExceptionType.DriverDigitalSignatureError)]
public class DriverDigitalSignatureMissing : IExceptionViewLoader
{
    /// <summary>
    /// Gets the header text for the error.
    /// </summary>
    public string Header => Core.Resources.Languages.Lang.ExceptionView_DriverDigitalSignatureErrorHeader;

    /// <summary>
    /// Gets the description text for the error.
    /// </summary>
    public string Description => Core.Resources.Languages.Lang.ExceptionView_DriverDigitalSignatureErrorDescription;

    /// <summary>
    /// Gets the dictionary of buttons with their labels and corresponding commands.
    /// </summary>
    public Dictionary<string, ICommand> Buttons => new Dictionary<string, ICommand>
                                                   {
                                                       {
                                                           Core.Resources.Languages.Lang.Common_OkLabel,
                                                           new RelayCommand(() => AppShutdownManager.CloseApp(cleanUp: true, exitCode: ExitCode))
                                                       },
                                                   };

    /// <summary>
    /// Gets the exit code associated with the error.
    /// </summary>
    public WinExitCodes ExitCode => WinExitCodes.DRIVER_DIGITAL_SIGNATURE_MISSING;
}
