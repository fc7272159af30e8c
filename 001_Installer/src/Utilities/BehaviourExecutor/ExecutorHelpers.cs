/*
 * Provides static steps run around driver installation, each returning an IOperationResult and
 * catching exceptions rather than letting them escape. Display settings and app package
 * preparation act only when their conditions hold and otherwise report success. The reboot check
 * turns a platform-readiness check into a reboot type, and the device check fails on the first
 * device with an unaccepted problem code. The registry writers reduce all results through
 * BehaviourExecutionDirector and record the install outcome, a final reboot and the highest driver
 * version under LocalMachine, reporting their own failures as FailureButContinue. None of these
 * methods takes a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Utilities.CommandLineArgsParser;
using Installer.Utilities.PreInstallViewManager.ErrorProtection.PlatformPreparationChecker.Validators;
using Microsoft.Win32;

namespace Installer.Utilities.BehaviourExecutor
{
    public static class ExecutorHelpers
    {
        /// <summary>
        /// Package identity that PrepareIgccToLaunchAsync both checks for and prepares.
        /// </summary>
        private const string IgccPackageName = "AppUp.IntelGraphicsExperience";

        public static async Task<IOperationResult> SetNewDisplaySettingsAsync()
        {
            try
            {
                // Both conditions must hold; with no ResCode switch or an invalid new setting
                // nothing changes and the step reports success. The result of ApplyNewSetting is
                // passed through unchanged, so its own failure kind reaches the caller.
                if (SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches.ResCode != null && SingletonBase<DisplaySettingsUtility>.Instance.IsNewSettingValid())
                {
                    return await Task.Run(() => SingletonBase<DisplaySettingsUtility>.Instance.ApplyNewSetting()).ConfigureAwait(false);
                }

                return ResultHelpers.GeneralSuccessfulResult;
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }

            return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure);
        }

        /// <summary>
        /// A missing package is not an error; the step still reports success, and only an exception
        /// from the check or the preparation gives FatalFailure.
        /// </summary>
        public static async Task<IOperationResult> PrepareIgccToLaunchAsync()
        {
            try
            {
                await Task.Run(() =>
                {
                    if (AppXPackageReader.PackageExist(IgccPackageName))
                    {
                        AppXPackageReader.PrepareAppXToLaunch(IgccPackageName);
                    }
                }).ConfigureAwait(false);

                return ResultHelpers.GeneralSuccessfulResult;
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }

            return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure);
        }

        /// <summary>
        /// The outcome is Success whenever the check completes; the reboot request travels in the
        /// result's reboot type, not in its outcome.
        /// </summary>
        public static async Task<IOperationResult> CheckOfDeviceRebootAsync(
            ICollection<DeviceDataBundle> devicesData,
            RebootType rebootTypeWhenRebootIsNeeded)
        {
            try
            {
                var deviceRebootValidator = new DeviceRebootRequiredValidator(devicesData);
                bool isPlatformPrepared = await deviceRebootValidator.IsPlatformPreparedAsync().ConfigureAwait(false);

                // E.g. a caller passing FinalReboot gets FinalReboot when the platform is not
                // prepared and NoReboot when it is.
                RebootType finalRebootTypeInCurrentOperation = !isPlatformPrepared
                    ? rebootTypeWhenRebootIsNeeded
                    : RebootType.NoReboot;

                return ResultHelpers.GetGeneralResult(OperationResult.Success, finalRebootTypeInCurrentOperation);
            }
            catch (Exception exception)
            {
                Logger.Exception(exception, "Something went wrong while reboot checking.");
            }

            return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure);
        }

        /// <summary>
        /// Stops at the first device with a problem, so later devices are not logged; an empty
        /// collection passes, and a null one throws inside and ends as FatalFailure.
        /// </summary>
        public static Task<IOperationResult> CheckDeviceStatusAfterMainOperationsAsync(ICollection<DeviceDataBundle> devicesData)
        {
            IOperationResult Exec()
            {
                try
                {
                    foreach (DeviceDataBundle deviceData in devicesData)
                    {
                        int? problemCode = deviceData.Device.DeviceProblemCode;

                        // A null code and the codes 0, 12 and 14 all count as acceptable; any
                        // other value, such as 10, fails the whole step.
                        if (problemCode != null && problemCode != 0 && problemCode != 14 &&
                            problemCode != 12)
                        {
                            string deviceName = deviceData.Device.DisplayName ?? "NULL";
                            string problemCodeString = problemCode?.ToString(CultureInfo.InvariantCulture) ?? "NULL";

                            Logger.Error($"After operation execution device has problem.  Device name = \"{deviceName}\".  Device manager error code: \"{problemCodeString}\".");
                            return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure);
                        }
                    }

                    return ResultHelpers.GeneralSuccessfulResult;
                }
                catch (Exception exception)
                {
                    Logger.Exception(exception, "Something went wrong while checking if any device has problem.");
                }

                return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure);
            }

            return Task.Run((Func<IOperationResult>)Exec);
        }

        /// <summary>
        /// Reduces all results to one general result and records its outcome under both GFX keys.
        /// </summary>
        public static Task<IOperationResult> SetFinalResultInRegistryAsync(ICollection<IOperationResult> allOperationResults)
        {
            IOperationResult Exec()
            {
                try
                {
                    // Thrown rather than returned so the catch logs it and the step ends with
                    // FailureButContinue like any other registry failure.
                    if (allOperationResults == null || allOperationResults.Count == 0)
                    {
                        throw new InvalidOperationException("List with all operation results is NULL or empty.");
                    }

                    IOperationResult generalResult = BehaviourExecutionDirector.GetGeneralProcessResult(allOperationResults);

                    // Both the WOW6432Node path and the native path are written so the value
                    // appears in the 32-bit and 64-bit registry views.
                    string[] intelRegistryKeys = { "SOFTWARE\\WOW6432Node\\Intel\\GFX\\", "SOFTWARE\\Intel\\GFX\\" };

                    // Only a general Success writes "success"; a general FailureButContinue or
                    // FatalFailure both write "fail".
                    string installOperationResult = generalResult.OperationResult == OperationResult.Success ? "success" : "fail";
                    foreach (string intelRegistryKey in intelRegistryKeys)
                    {
                        // CreateSubKey opens the key if present and creates it otherwise, with
                        // write access; an exception on the first path skips the second.
                        RegistryKey subKey = Registry.LocalMachine.CreateSubKey(intelRegistryKey, true);
                        subKey.SetValue("install", installOperationResult);
                    }

                    return ResultHelpers.GeneralSuccessfulResult;
                }
                catch (Exception exception)
                {
                    Logger.Exception(exception, "Something went wrong while setting final result in registry key.");
                }

                return ResultHelpers.GetGeneralResult(OperationResult.FailureButContinue);
            }

            return Task.Run((Func<IOperationResult>)Exec);
        }

        /// <summary>
        /// Writes only when the general result asks for FinalReboot; for any other reboot type no
        /// value is written and an existing "reboot" value is left as it is.
        /// </summary>
        public static Task<IOperationResult> SetFinalRebootTypeInRegistryAsync(ICollection<IOperationResult> allOperationResults)
        {
            IOperationResult Exec()
            {
                try
                {
                    if (allOperationResults == null || allOperationResults.Count == 0)
                    {
                        throw new InvalidOperationException("List with all operation results is NULL or empty.");
                    }

                    IOperationResult generalResult = BehaviourExecutionDirector.GetGeneralProcessResult(allOperationResults);

                    string[] intelRegistryKeys = { "SOFTWARE\\WOW6432Node\\Intel\\GFX\\", "SOFTWARE\\Intel\\GFX\\" };
                    if (generalResult.Reboot == RebootType.FinalReboot)
                    {
                        foreach (string intelRegistryKey in intelRegistryKeys)
                        {
                            RegistryKey subKey = Registry.LocalMachine.CreateSubKey(intelRegistryKey, true);
                            subKey.SetValue("reboot", "reboot");
                        }
                    }

                    return ResultHelpers.GeneralSuccessfulResult;
                }
                catch (Exception exception)
                {
                    Logger.Exception(exception, "Something went wrong while setting reboot type in registry key.");
                }

                return ResultHelpers.GetGeneralResult(OperationResult.FailureButContinue);
            }

            return Task.Run((Func<IOperationResult>)Exec);
        }

        /// <summary>
        /// Unlike the two writers above, this one writes only the native path, not the WOW6432Node
        /// path.
        /// </summary>
        public static Task<IOperationResult> SetInstalledDriverVersionInRegistryAsync(ICollection<DriverDataBundle> driversToInstall)
        {
            IOperationResult Exec()
            {
                try
                {
                    if (driversToInstall == null || driversToInstall.Count == 0)
                    {
                        throw new InvalidOperationException("List of the drivers to install is NULL or empty.");
                    }

                    // Picks the highest version, compared component by component; e.g. drivers at
                    // 2.0.1 and 2.0.10 give 2.0.10.
                    Version driversVersion = driversToInstall.OrderByDescending(t => t.InfFile.Version).First().InfFile.Version;
                    // The default comparer sorts null below any version, so this only trips when
                    // no driver has a version.
                    if (driversVersion == null)
                    {
                        throw new InvalidOperationException("Version of the driver is NULL.");
                    }

                    RegistryKey subKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Intel\\GFX\\", true);
                    // A Version is not a native registry type, so SetValue stores its string form
                    // as a string value.
                    subKey.SetValue("version", driversVersion);

                    return ResultHelpers.GeneralSuccessfulResult;
                }
                catch (Exception exception)
                {
                    Logger.Exception(exception, "Something went wrong while setting reboot type in registry key.");
                }

                return ResultHelpers.GetGeneralResult(OperationResult.FailureButContinue);
            }

            return Task.Run((Func<IOperationResult>)Exec);
        }
    }
}
