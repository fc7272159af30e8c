/*
 * Runs the installer without a window, either uninstalling or installing display and Intel audio
 * drivers, and returns a Windows exit code. ExecuteModeAsync first prepares, choosing uninstall or
 * install from the parsed switches. Preparation runs the checkers and, when they pass, stores a
 * graphics director and, if matching audio devices exist, an audio director in properties.
 * Execution then runs the graphics director, then the audio one, and folds both result lists into
 * one exit code. Dispose releases whichever directors preparation created.
 */
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;
using Installer.Core.Models.StatusInformer;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Utilities.CommandLineArgsParser;
using Installer.Utilities.PreInstallViewManager.ErrorProtection;
using Installer.Utilities.PreInstallViewManager.ErrorProtection.DeviceCorruptionChecker;
using Installer.Utilities.PreInstallViewManager.ErrorProtection.PlatformPreparationChecker;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Installer.Utilities.BehaviourExecutor;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;

namespace Installer.Utilities.SpecialModeSelector.Modes
{
    public class SilentMode : IMode, IDisposable
    {
        private bool _disposedValue;

        public SilentMode()
        {
            // Observer is registered at construction, so status events from the whole run,
            // including InitializingInstallation, reach the event log.
            Core.Utilities.SingletonBase<InstallationStatusInformer>.Instance.RegisterObserver(new EventLogObserver());
        }

        #region Properties
        /// <summary>
        /// A null switch set counts as not silent.
        /// </summary>
        public bool MustBeExecuted => SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches?.SilentMode ?? false;
        public bool NeedsUI => false;
        public bool AfterExecutionNeedsClosing => true;

        public string LogOnStartMessage => "Silent mode has been started.";
        public string LogOnSuccessMessage => "Silent mode has been successfuly completed.";
        public string LogOnFailureMessage => "Silent mode failed.";

        /// <summary>
        /// Set only by the prepare methods and null until preparation succeeds; Dispose releases
        /// it.
        /// </summary>
        private BehaviourExecutionDirector GfxBehaviourExecutionDirector {
            get; 
            set;
        }
        /// <summary>
        /// Stays null when no Intel audio device or driver is found, which ExecuteModeAsync treats
        /// as a graphics-only run.
        /// </summary>
        private BehaviourExecutionDirector AudioBehaviourExecutionDirector {
            get;
            set;
        }
        #endregion
        #region Methods

        /// <summary>
        /// Preparation must come first because it creates the directors the later steps run. An
        /// unexpected exception closes the app with ERROR and still returns ERROR to the caller.
        /// </summary>
        public async Task<WinExitCodes> ExecuteModeAsync()
        {
            try
            {
                Logger.Message("Silent installation has started...");

                Core.Utilities.SingletonBase<InstallationStatusInformer>.Instance.NotifyObservers(InstallationStatus.InitializingInstallation);

                var prepareResult = await PrepareExecutorAsync().ConfigureAwait(false);

                // Any non-success code from preparation, such as DRIVER_FILE_NOT_FOUND or a
                // checker's failure code, is returned unchanged and nothing is executed.
                if (prepareResult != WinExitCodes.SUCCESS)
                {
                    return prepareResult;
                }
                // Both prepare methods assign this director before returning SUCCESS, so this only
                // guards against the call order being broken.
                if (GfxBehaviourExecutionDirector is null)
                {
                    throw new InvalidOperationException($"{nameof(BehaviourExecutionDirector)} list is empty. Please use {nameof(PrepareExecutorAsync)} method first.");
                }

                var gfxSilentModeResults = await GfxBehaviourExecutionDirector.ExecuteInstallationProcessAsync().ConfigureAwait(false);

                if (AudioBehaviourExecutionDirector is null)
                {
                    return GetGeneralSilentModeExitCode(gfxSilentModeResults);
                }

                // Audio runs after graphics, not alongside it. Its results are appended after the
                // graphics results before one general result is computed.
                var audioSilentModeResults = await AudioBehaviourExecutionDirector.ExecuteInstallationProcessAsync().ConfigureAwait(false);

                return GetGeneralSilentModeExitCode(gfxSilentModeResults.Concat(audioSilentModeResults).ToList());
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                AppShutdownManager.CloseApp(true, WinExitCodes.ERROR, false);
                return WinExitCodes.ERROR;
            }
        }

        #endregion
        #region Garbage collector
        /// <summary>
        /// _disposedValue makes repeated calls do nothing. With disposing false, the directors are
        /// left untouched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue) {
                if (disposing) {
                    GfxBehaviourExecutionDirector?.Dispose();
                    AudioBehaviourExecutionDirector?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region Static Members
        /// <summary>
        /// Order matters: CheckPossibilityOfInstallationAsync creates and runs these one at a time
        /// and stops at the first failure, so later checkers are never constructed.
        /// </summary>
        private static readonly ICollection<Func<ICollection<DeviceDataBundle>, IPreInstallSilentModeChecker>> _preInstallSilentModeCheckers =
            new List<Func<ICollection<DeviceDataBundle>, IPreInstallSilentModeChecker>>
            {
                (d) => new DevicesSupportChecker(d),
                (d) => new PlatformPreparationChecker(d),
                (d) => new WarningPreInstallChecker(d),
                (d) => new DeviceCorruptionChecker(d)
            };

        /// <summary>
        /// FatalFailure maps to ERROR. A reboot code is only returned for Success with a
        /// BeforeContinuationReboot or FinalReboot. Any other outcome gives SUCCESS.
        /// </summary>
        private static WinExitCodes GetGeneralSilentModeExitCode(ICollection<IOperationResult> operationsResult)
        {
            // Folds all operation results into one outcome and reboot type. Example: Success with
            // FinalReboot gives REBOOT_REQUIRED, Success with any other reboot type gives SUCCESS,
            // and FatalFailure gives ERROR whatever the reboot type.
            var result = BehaviourExecutionDirector.GetGeneralProcessResult(operationsResult);

            if (result.OperationResult == OperationResult.FatalFailure)
            {
                Logger.Message("Silent mode has failed.");

                return WinExitCodes.ERROR;
            }

            // Any outcome other than FatalFailure reaches this line and is logged as successful.
            Logger.Message("Silent mode was successful.");

            if (result.OperationResult == OperationResult.Success && (result.Reboot == RebootType.BeforeContinuationReboot || result.Reboot == RebootType.FinalReboot))
            {
                return WinExitCodes.REBOOT_REQUIRED;
            }

            return WinExitCodes.SUCCESS;
        }

        /// <summary>
        /// A null switch set or a null Uninstall flag falls through to installation.
        /// </summary>
        private Task<WinExitCodes> PrepareExecutorAsync()
        {
            var isUninstallModeSet = SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches?.Uninstall;

            if (isUninstallModeSet ?? false)
            {
                return PrepareUninstallExecutorAsync();
            }

            return PrepareInstallExecutorAsync();
        }

        /// <summary>
        /// The uninstall checker runs against display and other supported devices. A null or
        /// SUCCESS code lets preparation continue; any other code is returned unchanged, with an
        /// extra warning for DRIVER_FILE_NOT_FOUND.
        /// </summary>
        private async Task<WinExitCodes> PrepareUninstallExecutorAsync()
        {
            ICollection<DeviceDataBundle> installerDevices = await DeviceDataBundlesCollectionUtility.DisplayAndOtherDevicesSupportedByInstaller;
            UninstallationPreparationChecker uninstallChecker = new(installerDevices);

            await uninstallChecker.StartCheckingInSilentAsync().ConfigureAwait(false);

            var exitCodeOnFailure = uninstallChecker.ExitCodeOnFailure;

            if (exitCodeOnFailure is null || exitCodeOnFailure == WinExitCodes.SUCCESS)
            {
                // Only devices whose driver in use is a display INF are targeted; an empty list
                // stops the run with DRIVER_FILE_NOT_FOUND before any director exists.
                var drivers = (await DeviceDataBundlesCollectionUtility.IntelDisplayDevicesSupportedByInstallerWithDriversInUse).Where(d => d.InfUsedByDevice is DisplayInfFile).ToList();

                if (drivers.Count == 0)
                {
                    return WinExitCodes.DRIVER_FILE_NOT_FOUND;
                }

                GfxBehaviourExecutionDirector = BehaviourExecutionDirector.CreateInstance(drivers, DeviceOperationType.Uninstallation);

                // Audio targets only devices whose driver in use is a MediaInfFile flagged as an
                // Intel audio driver; with none, the audio director stays null and only graphics
                // is uninstalled.
                var audioDrivers = (await DeviceDataBundlesCollectionUtility.AudioDevicesSupportedByInstallerWithDriverInUse).Where(
                    d =>
                    {
                        var mediaInf = d.InfUsedByDevice as MediaInfFile; return mediaInf is not null && mediaInf.IsIntelAudioDriver;
                    });

                if (audioDrivers.Count() > 0)
                {
                    AudioBehaviourExecutionDirector = BehaviourExecutionDirector.CreateInstance(audioDrivers.ToList(), DeviceOperationType.Uninstallation);
                }

                return WinExitCodes.SUCCESS;
            }

            if (exitCodeOnFailure.Value == WinExitCodes.DRIVER_FILE_NOT_FOUND)
            {
                Logger.Warning($"No drivers to uninstall.");
            }

            return exitCodeOnFailure.Value;
        }

        /// <summary>
        /// A failing pre-install checker code is returned without creating any director.
        /// </summary>
        private async Task<WinExitCodes> PrepareInstallExecutorAsync()
        {
            var errorProtectionExitCode = await CheckPossibilityOfInstallationAsync().ConfigureAwait(false);

            if (errorProtectionExitCode is null || errorProtectionExitCode == WinExitCodes.SUCCESS)
            {
                // Installation targets display and audio devices, while the checks in
                // CheckPossibilityOfInstallationAsync ran on display and other devices.
                ICollection<DeviceDataBundle> installerDevices = await DeviceDataBundlesCollectionUtility.DisplayAndAudioDevicesSupportedByInstaller;

                // Fills the extras list that the update's last step installs (unless --noExtras),
                // as the update stage fills it in the window.
                await SingletonBase<ExtrasInstallationUtility>.Instance.InitializeExtrasComponentsAsync().ConfigureAwait(false);

                // The switch picks StartOver; when it is absent or the switches are null, the
                // install is an Update.
                var silentModeBehaviour = SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches?.SilentFreshMode ?? false ?
                        DeviceOperationType.StartOver :
                        DeviceOperationType.Update;

                // Graphics gets the devices whose matching installer INF is a display INF; the
                // director is created even when that filtered list is empty.
                GfxBehaviourExecutionDirector = BehaviourExecutionDirector.CreateInstance(installerDevices.Where(d => d.MatchingInstallerInf is DisplayInfFile).ToList(), silentModeBehaviour);

                // The pattern match keeps MediaInfFile entries flagged as Intel audio drivers; an
                // empty list leaves the audio director null.
                var audioDevices = installerDevices.Where(d => d.MatchingInstallerInf is MediaInfFile mediaInf && mediaInf.IsIntelAudioDriver).ToList();

                if (audioDevices.Count > 0)
                {
                    AudioBehaviourExecutionDirector = BehaviourExecutionDirector.CreateInstance(audioDevices, silentModeBehaviour);
                }

                return WinExitCodes.SUCCESS;
            }

            return errorProtectionExitCode.Value;
        }

        /// <summary>
        /// Returns the first checker's non-success code, or null when every checker passed; a
        /// checker reporting null or SUCCESS counts as passed. Example: if
        /// PlatformPreparationChecker fails, WarningPreInstallChecker and DeviceCorruptionChecker
        /// are never created.
        /// </summary>
        private async Task<WinExitCodes?> CheckPossibilityOfInstallationAsync()
        {
            ICollection<DeviceDataBundle> devicesToCheck = await DeviceDataBundlesCollectionUtility.DisplayAndOtherDevicesSupportedByInstaller;

            foreach (var checkerCreator in _preInstallSilentModeCheckers)
            {
                var checker = checkerCreator(devicesToCheck);

                await checker.StartCheckingInSilentAsync().ConfigureAwait(false);

                if (checker.ExitCodeOnFailure.HasValue && checker.ExitCodeOnFailure != WinExitCodes.SUCCESS)
                {
                    return checker.ExitCodeOnFailure;
                }
            }

            return null;
        }
        #endregion
    }
}
