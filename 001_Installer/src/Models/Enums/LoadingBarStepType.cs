/*
 * Loading-bar steps take the values 0 to 3 in declared order, and None comes last with value 4.
 */
namespace Installer.Models.Enums
{
	public enum LoadingBarStepType
	{
		PreInstall,
		Setup,
		Install,
		Done,
		None,
	}
}
