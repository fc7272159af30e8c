using System.Collections.Generic;
using System.Windows.Input;
using Installer.Core.Models.Enums;

namespace Installer.Utilities.ExceptionViewManager.Loaders
{
    /// <summary>
    /// Supplies the content of an exception view: a header, a description, buttons as a
    /// string-keyed map of commands, and the exit code to use.
    /// </summary>
    public interface IExceptionViewLoader
	{
        string Header { get; }
        string Description { get; }
        Dictionary<string, ICommand> Buttons { get; }
        WinExitCodes ExitCode { get; }
    }
}
