using System.Collections.Generic;
using Installer.Core.Models.Logging;

namespace Installer.Models.InstallationStages
{
	/// <summary>
	/// Progress screen data: progress value, status line, the installation details lines and the
	/// visibility of the details and of the cancel button.
	/// </summary>
	public class InstallationInProgressModel
	{
		public ICollection<LoggerMessage> InstallationDetails { get; set; } = new List<LoggerMessage>();
		public bool IsInstallationCancelButtonVisible { get; set; } = true;
		public int CurrentProgressValue { get; set; }
		public bool IsIndeterminate { get; set; } = true;
		public bool AreInstallationDetailsDisplayed { get; set; }
		public string CurrentInstallationStatusMessage { get; set; }
	}
}
