/*
 * Drives the preparing-drivers page once it is shown, through three tasks run in order: error
 * checks, warning checks, then the update stage if nothing stopped it. The error checks run four
 * checkers built from the supported devices, each posting its status message. The first checker
 * that reports a failure view model has that page shown and ends the loop. Two flags link the
 * steps: _viewHasBeenDisplayed, set whenever this class navigates, skips the warning check, and
 * _canDisplayUpdateStage, cleared by any failure or warning, blocks the last step. Broken warning
 * protectors lead to PreInstallWarningProtectionViewModel, and exceptions lead to an
 * InstallationFailed error page.
 */
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Models.Enums;
using Installer.Models.InstallationStages;
using Installer.Utilities;
using Installer.Utilities.PreInstallViewManager.ErrorProtection;
using Installer.Utilities.PreInstallViewManager.WarningProtection;
using Installer.Utilities.PreInstallViewManager.WarningProtection.Protectors;
using Installer.ViewModels.InstallerStages.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DeviceCorruptionChecker = Installer.Utilities.PreInstallViewManager.ErrorProtection.DeviceCorruptionChecker;
using PlatformPreparationChecker = Installer.Utilities.PreInstallViewManager.ErrorProtection.PlatformPreparationChecker;

namespace Installer.ViewModels.InstallerStages
{
    public class PreparingDriversStageViewModel : BaseViewModel, IStageWithTasksAfterDisplaying
    {
        // PROPOERTIES
        private readonly PreparingDriversModel _preparingDriversModel;

        /// <summary>
        /// Stores factories, not instances, so each run builds fresh checkers for the current
        /// device list. The list order is the run order, and the first failure wins.
        /// </summary>
        private static readonly ICollection<Func<ICollection<DeviceDataBundle>, IPreInstallUiModeChecker>> UiPreInstallCheckers
                     = new List<Func<ICollection<DeviceDataBundle>, IPreInstallUiModeChecker>>()
                     {
                         (d) => new UninstallationPreparationChecker(d),
                         (d) => new DevicesSupportChecker(d),
                         (d) => new PlatformPreparationChecker.PlatformPreparationChecker(d),
                         (d) => new DeviceCorruptionChecker.DeviceCorruptionChecker(d)
                     };

        /// <summary>
        /// Set only by DisplayStageAsync, which every navigation in this class goes through.
        /// </summary>
        private bool _viewHasBeenDisplayed;
        /// <summary>
        /// Starts true. Every path that shows a page other than the update stage clears it before
        /// navigating.
        /// </summary>
        private bool _canDisplayUpdateStage = true;
        public override LoadingBarStepType AssignedBarStepType => LoadingBarStepType.PreInstall;

        public string PreparingDriversStep
        {
            get
            {
                return _preparingDriversModel.PreparingDriversStep ?? string.Empty;
            }
            set
            {
                _preparingDriversModel.PreparingDriversStep = value;
                OnPropertyChanged(nameof(PreparingDriversStep));
            }
        }
        /// <summary>
        /// The order matters: each later step reads the flags set by the earlier ones.
        /// </summary>
        public IEnumerable<Func<Task>> AfterDisplayingTasksAsync
        {
            get
            {
                yield return ErrorsCheckBeforeInstallationAsync;
                yield return WarningsCheckBeforeInstallationAsync;
                yield return IfAllChecksWereSuccessfulDisplayUpdateViewAsync;
            } 
        }


        public PreparingDriversStageViewModel()
        {
            _preparingDriversModel = new PreparingDriversModel();
            // The same message is set again at the start of ErrorsCheckBeforeInstallationAsync.
            PreparingDriversStep = Lang.CheckingDriverStep_PreparingInstallerDriverMsg;
        }



        // OTHER METHODS
        private static async Task<ICollection<IWarningPreInstallProtector>> GetAndLogBrokenWarningProtectorsAsync(ICollection<DeviceDataBundle> devicesToCheck)
        {
            // The broken protectors are collected first, and the same manager then logs messages
            // about them.
            var warningManager = new WarningPreInstallationProtectionManager(devicesToCheck);

            ICollection<IWarningPreInstallProtector> brokenWarningProtectors = await warningManager.GetBrokenProtectorsAsync()
                                                                                                   .ConfigureAwait(false);

            await warningManager.LogMessagesAboutBrokenProtectionsAsync()
                                .ConfigureAwait(false);

            return brokenWarningProtectors;
        }
        private Task DisplayFatalErrorViewAsync()
        {
            _canDisplayUpdateStage = false;
            return DisplayStageAsync(new ErrorStageViewModel(HandledExceptionType.InstallationFailed));
        }
        private Task DisplayUpdateStageViewAsync()
        {
            return DisplayStageAsync(new UpdateInstallationStageViewModel());
        }
        private Task DisplayWarningBrokenProtectionsViewAsync(ICollection<IWarningPreInstallProtector> brokenProtectors)
        {
            var warningViewModel = new PreInstallWarningProtectionViewModel(this, brokenProtectors);
            return DisplayStageAsync(warningViewModel);
        }

        private Task DisplayStageAsync(BaseViewModel viewModelToDisplay)
        {
            // Set before navigating, so the flag stays true even if the navigation call throws.
            _viewHasBeenDisplayed = true;
            return MainWindowViewModel.Instance.DisplayStageAsync(viewModelToDisplay);
        }

        private async Task ErrorsCheckBeforeInstallationAsync()
        {
            try
            {
                PreparingDriversStep = Lang.CheckingDriverStep_PreparingInstallerDriverMsg;
                // The device list is awaited here and fetched again by the warning check.
                ICollection<DeviceDataBundle> devicesToCheck = await DeviceDataBundlesCollectionUtility.DisplayAndOtherDevicesSupportedByInstaller;

                foreach (Func<ICollection<DeviceDataBundle>, IPreInstallUiModeChecker> uiChecker in UiPreInstallCheckers)
                {
                    IPreInstallUiModeChecker checker = uiChecker.Invoke(devicesToCheck);

                    // After the ConfigureAwait(false) below, later setter calls, and thus their
                    // notifications, may run off the UI thread.
                    PreparingDriversStep = checker.UiStatusBarMessage;

                    await checker.StartCheckingWithUIAsync().ConfigureAwait(false);

                    BaseViewModel? viewModelOnFailureOrNull = checker.ViewModelOnFailure;

                    if (viewModelOnFailureOrNull is not null)
                    {
                        // Cleared before navigating, so the final step cannot replace the failure
                        // page. The break skips the remaining checkers; for example, if
                        // DevicesSupportChecker fails, the platform and corruption checkers never
                        // run.
                        _canDisplayUpdateStage = false;

                        await DisplayStageAsync(viewModelOnFailureOrNull).ConfigureAwait(true);

                        break;
                    }                       
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                // A fatal error page sets _viewHasBeenDisplayed, which skips the warning check,
                // and clears _canDisplayUpdateStage, so the last step leaves the page shown.
                await DisplayFatalErrorViewAsync().ConfigureAwait(true);
            }
        }
        private async Task WarningsCheckBeforeInstallationAsync()
        {          
            try
            {
                // Skipped when an error or failure page has already been shown by the previous
                // step.
                if(!_viewHasBeenDisplayed)
                {
                    PreparingDriversStep = Lang.CheckingDriverStep_CheckingDriversProtectionsMsg;

                    ICollection<IWarningPreInstallProtector> brokenProtectors
                        = await GetAndLogBrokenWarningProtectorsAsync(await DeviceDataBundlesCollectionUtility.DisplayAndOtherDevicesSupportedByInstaller)
                                                                                                              .ConfigureAwait(false);

                    // An empty collection means no broken protections, so _canDisplayUpdateStage
                    // stays true and the last step proceeds.
                    if (brokenProtectors.Count > 0)
                    {
                        _canDisplayUpdateStage = false;
                        await DisplayWarningBrokenProtectionsViewAsync(brokenProtectors).ConfigureAwait(true);
                    }
                } 
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, $"Something went wrong while checking warnings before installation.");
                await DisplayFatalErrorViewAsync().ConfigureAwait(true);
            }
        }
        /// <summary>
        /// Navigates only if no earlier step cleared the flag. Errors here are only logged, with no
        /// fallback page.
        /// </summary>
        private async Task IfAllChecksWereSuccessfulDisplayUpdateViewAsync()
        {
            try
            {
                if (_canDisplayUpdateStage)
                {
                    await DisplayUpdateStageViewAsync().ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);                
            }
        }
    }
}
