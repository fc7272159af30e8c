namespace Installer.Models.InstallationStages
{
	/// <summary>
	/// Preparing-drivers screen data: the step message shown while the checks run.
	/// </summary>
	public class PreparingDriversModel
	{
		public string PreparingDriversStep { get; set; }
	}
}
