namespace Installer.Models.InstallationStages
{
	/// <summary>
	/// Data of the screen shown after a successful install, repair or uninstall.
	/// </summary>
	public class OperationCompleteModel
	{
		public string OperationCompleteHeader { get; set; }
		public bool IsRebootRequired { get; set; }
		public bool IsIntelDownloadCenterVisible { get; set; }
	}
}
