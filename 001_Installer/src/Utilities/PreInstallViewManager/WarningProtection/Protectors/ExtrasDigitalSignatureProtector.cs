/*
 * Checks that every embedded extra component installer passes Wintrust.IsTrusted, unless the
 * NoExtras switch is set. The installer paths come from the extras resource manager. They are
 * checked for null entries and missing files, then tested on the thread pool. The untrusted paths
 * are kept for LogMessageWhenProtectionBroken. Any failure, including a missing file, reports the
 * protection as broken.
 */
using Installer.Core.Models;
using Installer.Core.Models.Components;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities;
using Installer.Core.Utilities.ComponentsResourcesManagement;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.WintrustApi;
using Installer.Models.InstallationStages;
using Installer.Utilities.CommandLineArgsParser;
using Installer.Utilities.SpecialModeSelector.Modes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Utilities.PreInstallViewManager.WarningProtection.Protectors
{
    public class ExtrasDigitalSignatureProtector : IWarningPreInstallProtector
    {
        /// <summary>
        /// Replaced on each check. Before any check it is empty, so logging then writes only the
        /// general message.
        /// </summary>
        private ICollection<string> _untrustedExtras = new List<string>();

        /// <summary>
        /// The device data is not used; the check depends only on the embedded extras.
        /// </summary>
        public ExtrasDigitalSignatureProtector(ICollection<DeviceDataBundle> devicesData) { }

        #region PRIVATE INTERFACE IMPLEMENTATION

        public async Task<bool> IsProtectionBrokenAsync()
        {
            try
            {
                LogCheckStarting();

                // The switch short-circuits before any extras are loaded or verified.
                if (ArgsParserUtility.Instance.ParsedSwitches.NoExtras)
                {
                    LogCheckSkippingWhenNoExtrasSwitchIsEnabled();
                    return false;
                }

                ICollection<string> extrasPath = await GetInstallableExtrasPathsAsync()
                    .ConfigureAwait(false);

                _untrustedExtras = await Task
                    .Run(() => extrasPath.Where(static p => !Wintrust.IsTrusted(p)).ToList())
                    .ConfigureAwait(false);

                // With untrusted extras found it returns at once, so the successful-ending message
                // is not logged.
                if (_untrustedExtras.Count > 0)
                    return true;

                LogCheckSuccessfulEnding();
                return false;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong while checking extras digital signature protection.");
            }

            // Reached only from the catch block, for example when VerifyExtrasPreparation rejects
            // a null component or a missing file.
            return true;
        }

        public HandledExceptionType ExceptionTypeWhenCannotContinue => HandledExceptionType.ExtrasDigitalSignatureError;

        public WinExitCodes ExitCodeWhenError => WinExitCodes.EXTRAS_DIGITAL_SIGNATURE_MISSING;

        public PreProtectionBrokenModel CreateProtectorModel()
            => new PreProtectionBrokenModel
            {
                Header = Lang.WarningView_SomethingIsNotRight,
                Description = Lang.WarningView_ExtrasDigitalSignatureVerificationQuestion,
                IsYesButtonVisible = true,
                IsNoButtonVisible = true
            };

        public void LogMessageWhenProtectionBroken()
        {
            foreach (string extra in _untrustedExtras)
                Logger.Warning($"Additional component is not digitally signed. Path = \"{extra ?? "NULL"}\".");

            // Logged even when the list is empty, such as after an exception in the check.
            Logger.Warning(Constants.ExtrasDigitalSignatureMissingMessage);
        }

        #endregion

        #region SETUP PREPARATION METHODS

        private static void LogCheckStarting()
        {
            Logger.Message("Checking extras digital signature protection.");
        }

        private static void LogCheckSuccessfulEnding()
        {
            Logger.Message("Checking extras digital signature protection has been successfully completed.");
        }

        private static void LogCheckSkippingWhenNoExtrasSwitchIsEnabled()
        {
            Logger.Message($"Parameter \"{nameof(ArgsParserUtility.Instance.ParsedSwitches.NoExtras)}\" is enabled. Skipping digital signature check of the extras.");
        }

        private static void VerifyExtrasPreparation(IEnumerable<InstallableComponent> extras)
        {
            // Materialised once so that both Any passes work on the same snapshot instead of
            // enumerating the source twice.
            List<InstallableComponent> exs = extras.ToList();

            if (exs.Any(static e => e is null))
                throw new InvalidOperationException("Cannot continue pre-install validation. At least one installable component is NULL.");

            if (exs.Any(static e => e.InstallerPath is null || !File.Exists(e.InstallerPath)))
                throw new InvalidOperationException("Cannot continue extras digital signature validation. At least one path of the installable component is NULL or file does not exist.");
        }
        #endregion

        #region SETUP PROTECTION VALIDATION
        private static async Task<ICollection<string>> GetInstallableExtrasPathsAsync()
        {
            ICollection<ExtrasComponent> extras = await Core.Utilities.SingletonBase<ExtraComponentsResourcesManager>.Instance
                .GetEmbeddedComponentsAsync()
                .ConfigureAwait(false);

            // Verification runs before the paths are projected, so null components or missing
            // files never reach Wintrust.
            VerifyExtrasPreparation(extras);
            return extras.Select(static e => e.InstallerPath).ToList();
        }
        #endregion
    }
}
