/*
 * Ties a stage view model to the loading-bar step it belongs to.
 */
using Installer.Models.Enums;

namespace Installer.ViewModels.InstallerStages.Interfaces
{
	public interface IInstallationStage
	{
		LoadingBarStepType AssignedBarStepType { get; }
	}
}
