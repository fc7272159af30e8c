/*
 * Update stage state holds a description, visibility flags for the component list and the
 * custom-installation button, and the setup components.
 */
using System.Collections.Generic;
using Installer.Models.StageHelpers;

namespace Installer.Models.InstallationStages
{
	public class UpdateModel
	{
		public string Description { get; set; }
		public bool IsSetupComponentsListVisible { get; set; }
		public bool IsCustomInstallationButtonVisible { get; set; }
		/// <summary>
		/// Starts as an empty list, so readers get no null unless a caller assigns one.
		/// </summary>
		public ICollection<Component> AvailableSetupComponents { get; set; } = new List<Component>();
	}
}
