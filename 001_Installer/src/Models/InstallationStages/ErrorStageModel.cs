using System.Collections.Generic;
using System.Windows.Input;

namespace Installer.Models.InstallationStages
{
	/// <summary>
	/// Error page data built by ExceptionViewLoadingManager: texts, buttons (label to command) and
	/// the exit code of the error.
	/// </summary>
	public class ErrorStageModel
	{
		public string Header { get; set; }
		public string Description { get; set; }
		public Dictionary<string, ICommand> Buttons { get; set; } = new Dictionary<string, ICommand>();
		public int ExitCode { get; set; }
	}
}
