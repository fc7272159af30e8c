/*
 * Reads BitLocker protection through WMI and, only in MUP mode, fails startup unless protection is
 * definitely off. The status property asks every encryptable volume for its protection status. No
 * usable value, or any failure of the whole query, becomes PROTECTION_UNKNOWN, which also fails
 * the check in MUP mode. Outside MUP mode the status is never read.
 */
using System;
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
    /// Represents the app startup operation that is responsible for protecting the app from a lack of BitLocker.
    /// </summary>
    /// <seealso cref="OtherOperations.StartupInformer"/>
    public sealed class BitLockerSecurer : IAppStartupSecurer
    {
        /// <summary>
        /// Set only when the result is PROTECTION_UNKNOWN. Once a query has come out unknown, later
        /// reads return that value without querying again, while other results are fetched anew on
        /// every read.
        /// </summary>
        private ProtectionStatus? _bitLockerProtectionStatus;

        /// <inheritdoc/>
        public AppStartupSecurerType AppStartupSecurerType =>
            AppStartupSecurerType.Bitlocker;

        /// <summary>
        /// Gets the bitlocker protection status on the host system.
        /// </summary>
        /// <returns>The <see cref="ProtectionStatus"/> if success, otherwise <see cref="ProtectionStatus.PROTECTION_UNKNOWN"/>.</returns>
        public ProtectionStatus? BitLockerProtectionStatus
        {
            get
            {
                try
                {
                    if (_bitLockerProtectionStatus != null)
                    {
                        return _bitLockerProtectionStatus;
                    }

                    using ManagementObjectSearcher searcher = new(@"root\cimv2\Security\MicrosoftVolumeEncryption", @"SELECT * FROM Win32_EncryptableVolume");

                    // Returns PROTECTION_ON if any volume reports it; otherwise the status of the
                    // first volume that yields a recognised value.
                    ProtectionStatus? firstStatus = null;
                    // The searcher lists the volumes, and each one is then opened by its DeviceID
                    // so that its GetProtectionStatus method can be invoked.
                    foreach (ManagementObject? encryptableVolume in searcher.Get().OfType<ManagementObject>())
                    {
                        // Errors for a single volume are swallowed, so the remaining volumes are
                        // still checked.
                        try
                        {
                            using ManagementObject volume = new(@"root\cimv2\Security\MicrosoftVolumeEncryption", $@"Win32_EncryptableVolume.DeviceID='{encryptableVolume["DeviceID"]}'", null);

                            ManagementBaseObject? outParams = volume.InvokeMethod("GetProtectionStatus", null, null);

                            // Volumes that return no status value are skipped.
                            if (outParams?["ProtectionStatus"] == null)
                            {
                                continue;
                            }

                            // Values that don't parse as an integer, or don't match a
                            // ProtectionStatus member, are ignored and never count as the first
                            // status.
                            if (int.TryParse(outParams["ProtectionStatus"].ToString(), out int protectionStatus) && Enum.IsDefined(typeof(ProtectionStatus), protectionStatus))
                            {
                                if ((ProtectionStatus)protectionStatus == ProtectionStatus.PROTECTION_ON)
                                {
                                    return ProtectionStatus.PROTECTION_ON;
                                }

                                // For volumes reporting off and then on, on is returned; for off
                                // and then an undefined value, off is kept.
                                firstStatus ??= (ProtectionStatus)protectionStatus;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // With no usable value from any volume, control reaches the unknown result
                    // below.
                    if (firstStatus != null)
                    {
                        return firstStatus;
                    }
                }
                catch (Exception e)
                {
                    // Rethrown while the logger is not prepared; otherwise the failure is logged
                    // and reported as unknown.
                    if (!Logger.IsLoggerPrepared)
                    {
                        throw;
                    }

                    Logger.Exception(e, "Something went wrong while checking if bitlocker is enabled.");
                }

                return _bitLockerProtectionStatus = ProtectionStatus.PROTECTION_UNKNOWN;
            }
        }

        /// <inheritdoc/>
        public bool Execute()
        {
            if (!ExitCodesManager.IsMupModeEnabled)
            {
                return true;
            }

            // In MUP mode both PROTECTION_ON and PROTECTION_UNKNOWN fail, so only a definite off
            // lets startup continue.
            return BitLockerProtectionStatus == ProtectionStatus.PROTECTION_OFF;
        }

        /// <inheritdoc/>
        public bool CanUseLogger =>
            true;

        /// <inheritdoc/>
        public bool ShutdownAfterFailed =>
            false;

        /// <inheritdoc/>
        public string MessageWhenSecurerBroken =>
            "The application cannot be started. Bitlocker cannot be enabled.";

        /// <inheritdoc/>
        public HandledStartupErrorModel ErrorModel =>
            new()
            {
                Header = Lang.AppStartupProtector_BitLockerHeader,
                Description = Lang.AppStartupProtector_BitLockerInfo
            };
    }
}
