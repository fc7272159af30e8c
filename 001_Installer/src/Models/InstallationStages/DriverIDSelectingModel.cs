namespace Installer.Models.InstallationStages
{
	/// <summary>
	/// Driver-id selection screen data: whether the driver details are shown.
	/// </summary>
	public class DriverIDSelectingModel
	{
		public bool IsDetailsInfoVisible { get; set; }
	}
}
