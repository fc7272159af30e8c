/*
 * Runs a fixed sequence of platform validators against the device bundles before installation and
 * records the result of the first one that fails. Each run builds fresh validators from the
 * factory list and awaits them one at a time. On the first false it copies that validator's view
 * model and exit code into ViewModelOnFailure and ExitCodeOnFailure. Both properties stay null
 * when every validator passes, and the silent and UI entry points share the same path.
 */
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using Installer.Utilities.PreInstallViewManager.ErrorProtection.PlatformPreparationChecker.Validators;
using Installer.ViewModels;
using Installer.ViewModels.InstallerStages;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Installer.Utilities.PreInstallViewManager.ErrorProtection.PlatformPreparationChecker
{
    public class PlatformPreparationChecker : IPreInstallUiModeChecker, IPreInstallSilentModeChecker
    {
        /// <summary>
        /// The validators run in this order and stop at the first failing one, which decides the
        /// code and the view.
        /// </summary>
        private static readonly ICollection<Func<ICollection<DeviceDataBundle>, IPlatformValidator>> PlatformValidatorsFunc = new List<Func<ICollection<DeviceDataBundle>, IPlatformValidator>>
            {
                (dev) => new DeviceRebootRequiredValidator(dev),
                (dev) => new DiskSpaceValidator(dev),
                (dev) => new DriverTypeValidator(dev),
                (dev) => new DriverLegacy4IdToDch2IdValidator(dev),
            };
        /// <summary>
        /// The caller's collection is stored, not copied, and handed to each validator the
        /// factories build, so all of them see the same bundles.
        /// </summary>
        private readonly ICollection<DeviceDataBundle> _devicesData;

        public PlatformPreparationChecker(ICollection<DeviceDataBundle> devicesData)
        {
            _devicesData = devicesData ?? throw new ArgumentNullException(nameof(devicesData));
        }

        public string UiStatusBarMessage => Lang.CheckingDriverStep_CheckingYourPlatform;
        public BaseViewModel? ViewModelOnFailure { get; private set; }
        public WinExitCodes? ExitCodeOnFailure { get; private set; }


        public Task StartCheckingInSilentAsync()
        {
            // Silent mode reuses the UI path unchanged, so it also fills ViewModelOnFailure.
            return StartCheckingWithUIAsync();
        }

        public async Task StartCheckingWithUIAsync()
        {
            try
            {
                foreach (var getValidator in PlatformValidatorsFunc)
                {
                    // Factories give a new validator on each run, so per-check state, such as the
                    // missing disk space, does not carry over between runs.
                    var validator   = getValidator(_devicesData);
                    var isPreparted = await IsPlatformPreparedForSingleValidatorAsync(validator).ConfigureAwait(false);
                    if (!isPreparted)
                    {
                        // The view model is read after the check because DiskSpaceValidator builds
                        // its view model from the shortfall it computed during that check.
                        SetBaseViewModelOnFailure(validator);
                        SetExitCodeOnFailure(validator);
                        // For example, if DiskSpaceValidator fails, DriverTypeValidator and
                        // DriverLegacy4IdToDch2IdValidator never run.
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception is a failure in UI mode too, so it gets the general error page.
                ExitCodeOnFailure = WinExitCodes.ERROR;
                ViewModelOnFailure = new ErrorStageViewModel(HandledExceptionType.InstallationFailed);
                Logger.Exception(e, "Something went wrong while checking platform preparation.");
            }
        }

        private static Task<bool> IsPlatformPreparedForSingleValidatorAsync(IPlatformValidator validator)
        {
            return validator.IsPlatformPreparedAsync();
        }

        private void SetBaseViewModelOnFailure(IPlatformValidator validator)
        {
            ViewModelOnFailure = validator.ViewModelOnFailure;
        }

        private void SetExitCodeOnFailure(IPlatformValidator validator)
        {
            ExitCodeOnFailure = validator.ExitCodeOnError;
        }
    }
}
