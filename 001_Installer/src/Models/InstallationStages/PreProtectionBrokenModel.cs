/*
 * Holds the header, description and four button-visibility flags for the prompt that
 * IWarningPreInstallProtector.CreateProtectorModel builds.
 */
using System.Windows;

namespace Installer.Models.InstallationStages
{
	public class PreProtectionBrokenModel
	{
		public string Header { get; set; }
		public string Description { get; set; }
		public bool IsYesButtonVisible { get; set; }
		public bool IsNoButtonVisible { get; set; }
		public bool IsCancelButtonVisible { get; set; }
		public bool IsOkButtonVisible { get; set; }
	}
}
