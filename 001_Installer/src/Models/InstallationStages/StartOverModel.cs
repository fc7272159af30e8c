/*
 * Start-over stage text, plus a flag for showing the repair button.
 */
namespace Installer.Models.InstallationStages
{
	public class StartOverModel
	{
		public string StartOverDescription { get; set; }
		public bool IsRepairButtonVisible { get; set; }
	}
}
