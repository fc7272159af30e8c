/*
 * Runs the warning protection checks in silent mode and turns any broken protection into an exit
 * code. The protection manager is built once from the device bundles. The check asks it for broken
 * protectors, logs their messages, and takes the exit code from the first one. ExitCodeOnFailure
 * stays null when nothing is broken.
 */
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Utilities.Logging;
using Installer.Utilities.PreInstallViewManager.WarningProtection;
using Installer.Utilities.PreInstallViewManager.WarningProtection.Protectors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Utilities.PreInstallViewManager.ErrorProtection
{
    public class WarningPreInstallChecker : IPreInstallSilentModeChecker
    {
        private readonly WarningPreInstallationProtectionManager _installationProtectionManager;

        public WarningPreInstallChecker(ICollection<DeviceDataBundle> devicesToCheck)
        {
            // Checked here because the bundles are passed straight to the manager's constructor.
            if (devicesToCheck is null) throw new ArgumentNullException(nameof(devicesToCheck));
            _installationProtectionManager = new WarningPreInstallationProtectionManager(devicesToCheck);
        }


        public WinExitCodes? ExitCodeOnFailure { get; private set; }


        public async Task StartCheckingInSilentAsync()
        {
            try
            {
                var brokenProtectors = await _installationProtectionManager.GetBrokenProtectorsAsync().ConfigureAwait(false);
                if (brokenProtectors.Count > 0)
                {
                    await _installationProtectionManager.LogMessagesAboutBrokenProtectionsAsync().ConfigureAwait(false);
                    // The exit code comes from the first broken protector. A null entry or null
                    // code falls back to ERROR.
                    ExitCodeOnFailure = brokenProtectors.FirstOrDefault()?.ExitCodeWhenError ?? WinExitCodes.ERROR;
                }
            }
            catch (Exception e)
            {
                // Failures in the manager or in its logging give the general ERROR code.
                ExitCodeOnFailure = WinExitCodes.ERROR;
                Logger.Exception(e);
            }
        }
    }
}
