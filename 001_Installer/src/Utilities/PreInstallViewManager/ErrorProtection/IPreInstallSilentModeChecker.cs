/*
 * A pre-install check for silent runs, which exposes a nullable exit code for failure.
 */
using System.Threading.Tasks;
using Installer.Core.Models.Enums;

namespace Installer.Utilities.PreInstallViewManager.ErrorProtection
{
	public interface IPreInstallSilentModeChecker
	{
		WinExitCodes? ExitCodeOnFailure { get; }
		Task StartCheckingInSilentAsync();
	}
}
