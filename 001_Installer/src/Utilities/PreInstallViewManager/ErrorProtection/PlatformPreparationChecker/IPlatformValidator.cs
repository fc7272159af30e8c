/*
 * A platform readiness check that returns whether the platform is prepared, with the error stage
 * view model and exit code to use when it is not.
 */
using System.Threading.Tasks;
using Installer.Core.Models.Enums;
using Installer.ViewModels.InstallerStages;

namespace Installer.Utilities.PreInstallViewManager.ErrorProtection.PlatformPreparationChecker
{
    public interface IPlatformValidator
    {
        Task<bool> IsPlatformPreparedAsync();

        ErrorStageViewModel ViewModelOnFailure { get; }

        WinExitCodes ExitCodeOnError { get; }
    }
}
