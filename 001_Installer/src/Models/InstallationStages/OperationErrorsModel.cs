namespace Installer.Models.InstallationStages
{
	/// <summary>
	/// Data of the screen shown after a failed install, repair or uninstall.
	/// </summary>
	public class OperationErrorsModel
	{
		public string OperationErrorsHeader { get; set; }
		public string OperationDescription { get; set; }
		public bool IsRebootWithAutoInstallButtonVisible { get; set; }
	}
}
