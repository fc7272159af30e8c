/*
 * Reads the Trusted Platform Module state through the WMI Win32_Tpm class and, only in MUP mode,
 * fails startup when the module reports being enabled. Each TPM object with a boolean
 * IsEnabled_InitialValue sets the status, and the last such object wins. When no object sets it,
 * the result is PROTECTION_UNKNOWN, which, unlike in the BitLocker check, lets startup continue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Installer.Core.Managers;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using Installer.Models;

namespace Installer.Utilities.AppStartupOperationManager.SecurityOperations
{
    /// <summary>
    /// Represents the app startup operation that is responsible for protecting the app from a lack of Trusted Platform Module.
    /// </summary>
    /// <seealso cref="OtherOperations.StartupInformer"/>
    public sealed class TPMSecurer : IAppStartupSecurer
    {
        /// <summary>
        /// Once a read completes, the status, including unknown, is kept here and returned by later
        /// reads without another query.
        /// </summary>
        private ProtectionStatus? _tpmProtectionStatus;

        /// <summary>
        /// Gets the TPM protection status.
        /// </summary>
        /// <returns><see cref="ProtectionStatus.PROTECTION_ON"/>, <see cref="ProtectionStatus.PROTECTION_OFF"/> or <see cref="ProtectionStatus.PROTECTION_UNKNOWN"/> if this information is unavailable.</returns>
        public ProtectionStatus? TpmProtectionStatus
        {
            get
            {
                if (_tpmProtectionStatus.HasValue)
                {
                    return _tpmProtectionStatus;
                }

                try
                {
                    ManagementObjectCollection? tpm = GetWin32TpmCollection();

                    // Errors while enumerating the objects are swallowed, keeping whatever status
                    // an earlier object already set.
                    try
                    {
                        // A null collection is treated as empty.
                        var tpmEnumerable = tpm?.OfType<ManagementObject>() ?? new List<ManagementObject>();

                        foreach (ManagementObject? obj in tpmEnumerable)
                        {
                            // Objects without a boolean value leave the status untouched; with two
                            // TPM objects reporting true and then false, the result is
                            // PROTECTION_OFF.
                            if (obj["IsEnabled_InitialValue"] is bool isEnabledInitial)
                            {
                                _tpmProtectionStatus = isEnabledInitial ? ProtectionStatus.PROTECTION_ON : ProtectionStatus.PROTECTION_OFF;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                catch (Exception e)
                {
                    // Failures in building or running the query are rethrown while the logger is
                    // not prepared; otherwise they are logged and fall through to unknown.
                    if (!Logger.IsLoggerPrepared)
                    {
                        throw;
                    }

                    Logger.Exception(e, "Something went wrong while checking if Trusted Platform Module is enabled.");
                }

                // An empty collection, or one with no boolean values, stores and returns unknown.
                return _tpmProtectionStatus ??= ProtectionStatus.PROTECTION_UNKNOWN;
            }
        }

        /// <inheritdoc/>
        public AppStartupSecurerType AppStartupSecurerType =>
            AppStartupSecurerType.TrustedPlatformModule;

        /// <inheritdoc/>
        public bool Execute()
        {
            if (!ExitCodesManager.IsMupModeEnabled)
            {
                return true;
            }

            // Only PROTECTION_ON fails; off and unknown both pass.
            return TpmProtectionStatus == ProtectionStatus.PROTECTION_OFF || TpmProtectionStatus == ProtectionStatus.PROTECTION_UNKNOWN;
        }

        /// <inheritdoc/>
        public bool CanUseLogger =>
            true;

        /// <inheritdoc/>
        public bool ShutdownAfterFailed =>
            false;

        /// <inheritdoc/>
        public string MessageWhenSecurerBroken =>
            "The application cannot be started. Trusted Platform Module cannot be enabled.";

        /// <inheritdoc/>
        public HandledStartupErrorModel ErrorModel => new()
        {
            Header = Lang.AppStartupProtector_TpmHeader,
            Description = Lang.AppStartupProtector_TpmInfo
        };

        private static ManagementObjectCollection? GetWin32TpmCollection()
        {
            // The \\.\ prefix targets the TPM namespace on the local machine.
            ManagementScope scope = new(@"\\.\ROOT\CIMV2\Security\MicrosoftTpm");
            ObjectQuery query = new("SELECT * FROM Win32_Tpm");
            using ManagementObjectSearcher searcher = new(scope, query);

            return searcher?.Get();
        }
    }
}
