/*
 * A pre-install check for UI runs, which exposes a status-bar message and the view model to show
 * on failure.
 */
using System.Threading.Tasks;
using Installer.ViewModels;

namespace Installer.Utilities.PreInstallViewManager.ErrorProtection
{
	public interface IPreInstallUiModeChecker
	{
		string UiStatusBarMessage { get; }
		BaseViewModel ViewModelOnFailure { get; }
		Task StartCheckingWithUIAsync();
	}
}
