/*
 * A warning-level pre-install check. IsProtectionBrokenAsync detects the problem,
 * LogMessageWhenProtectionBroken logs it, and CreateProtectorModel builds the prompt's
 * PreProtectionBrokenModel. It also gives the exception type and exit code for when installation
 * cannot continue.
 */
using System.Threading.Tasks;
using Installer.Core.Models.Enums;
using Installer.Models.InstallationStages;

namespace Installer.Utilities.PreInstallViewManager.WarningProtection.Protectors
{
    public interface IWarningPreInstallProtector
    {
        Task<bool> IsProtectionBrokenAsync();

        void LogMessageWhenProtectionBroken();

        PreProtectionBrokenModel CreateProtectorModel();

        HandledExceptionType ExceptionTypeWhenCannotContinue { get; }

        WinExitCodes ExitCodeWhenError { get; }
    }
}
