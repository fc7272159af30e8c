namespace Installer.Models.InstallationStages
{
	/// <summary>
	/// Texts of one consent: header, short text and the detailed text behind the details button.
	/// </summary>
	public class ConsentStageModel
	{
		public string ConsentHeader { get; set; }
		public string ConsentText { get; set; }
		public string ConsentDetailedText { get; set; }
	}
}
