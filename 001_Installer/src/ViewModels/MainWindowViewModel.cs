/*
 * Singleton for the main installer window: it holds the current and previous stage view models,
 * mirrors the current stage's loading bar step into flags on MainWindowModel, and decides how the
 * app closes. Stages change through DisplayStageAsync or DisplayPreviousStageAsync, which run a
 * stage's optional before-display tasks, assign CurrentInstallationStage and then run its
 * after-display tasks. Closing depends on the current stage: a completed driver operation exits
 * with reboot or success codes, the progress stage first asks the user to confirm, and any other
 * stage exits as closed by the user.
 */
using Installer.Core.Models.Enums;
using Installer.Core.Utilities.Logging;
using Installer.Helpers;
using Installer.Models;
using Installer.Models.Enums;
using Installer.Models.InstallationStages;
using Installer.MVVM.Common;
using Installer.Services.CustomDialogService;
using Installer.Utilities;
using Installer.Utilities.CommandLineArgsParser;
using Installer.ViewModels.InstallerStages;
using Installer.ViewModels.InstallerStages.Interfaces;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;

namespace Installer.ViewModels
{
    public class MainWindowViewModel : SingletonBase<MainWindowViewModel>, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Backing store for the step flags and the version; the matching properties only write
        /// through to it and notify.
        /// </summary>
        private readonly MainWindowModel _mainWindowModel;
        private BaseViewModel _viewModel;
        private BaseViewModel _previousViewModel;
        private bool _disposedValue;

        /// <summary>
        /// A System.Timers.Timer created with default settings and not started here; Dispose(bool)
        /// disposes it.
        /// </summary>
        public readonly Timer AdvertisementsChangeTimer = new Timer();

        public event PropertyChangedEventHandler PropertyChanged;

        #region Constructors
        public MainWindowViewModel()
        {
            _mainWindowModel = new MainWindowModel();

            // The command forwards its parameter to CloseAppAsync, which does not use it.
            CloseAppCmd = new AsyncCommand<object>(CloseAppAsync);
            // The window opens on the pre-install stage with the terms box checked (passive mode
            // clicks Next without ticking it). The setter also sets the bar to that stage's step.
            CurrentInstallationStage = new StartStageViewModel(isTermsConditionsFieldChecked: true);
        }
        #endregion

        #region Public Properties
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Null assignments are ignored. Otherwise the old stage moves to PreviousInstallationStage
        /// before the bar is set for the new one: the previous-stage setter also sets the bar, to
        /// the old stage's step, and the later call here overrides it.
        /// </summary>
        public BaseViewModel CurrentInstallationStage
        {
            get => _viewModel;
            set
            {
                if (value is null)
                {
                    return;
                }

                // On the first assignment _viewModel is null, so the previous-stage setter ignores
                // it and the previous stage stays null.
                PreviousInstallationStage = _viewModel;
                _viewModel = value;
                SetLoadingBarStep(_viewModel.AssignedBarStepType);
                OnPropertyChanged(nameof(CurrentInstallationStage));
            }
        }

        /// <summary>
        /// Null is ignored, so once a previous stage has been set it can be replaced but never
        /// cleared.
        /// </summary>
        public BaseViewModel PreviousInstallationStage
        {
            get => _previousViewModel;
            set
            {
                if (value == null)
                {
                    return;
                }
                _previousViewModel = value;
                SetLoadingBarStep(_previousViewModel.AssignedBarStepType);
                OnPropertyChanged(nameof(PreviousInstallationStage));
            }
        }

        public ICommand CloseAppCmd { get; private set; }

        /// <summary>
        /// Each step flag writes through to MainWindowModel and notifies; SetLoadingBarStep sets
        /// exactly one of the four flags to true for each visible step.
        /// </summary>
        public bool IsPreInstallStep
        {
            get => _mainWindowModel.IsPreInstallStep;
            set
            {
                _mainWindowModel.IsPreInstallStep = value;
                OnPropertyChanged(nameof(IsPreInstallStep));
            }
        }
        public bool IsSetupStep
        {
            get => _mainWindowModel.IsSetupStep;
            set
            {
                _mainWindowModel.IsSetupStep = value;
                OnPropertyChanged(nameof(IsSetupStep));
            }
        }
        public bool IsInstallStep
        {
            get => _mainWindowModel.IsInstallStep;
            set
            {
                _mainWindowModel.IsInstallStep = value;
                OnPropertyChanged(nameof(IsInstallStep));
            }
        }
        public bool IsDoneStep
        {
            get => _mainWindowModel.IsDoneStep;
            set
            {
                _mainWindowModel.IsDoneStep = value;
                OnPropertyChanged(nameof(IsDoneStep));
            }
        }

        public bool IsLoadingBar
        {
            get => _mainWindowModel.IsLoadingBar;
            set
            {
                _mainWindowModel.IsLoadingBar = value;
                OnPropertyChanged(nameof(IsLoadingBar));
            }
        }

        public string Version
        {
            get => _mainWindowModel.Version;
            set
            {
                _mainWindowModel.Version = value;
                OnPropertyChanged(nameof(Version));
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Builds a new dialog service over the application's main window on each call, maps
        /// WarningDialogBoxViewModel to WarningWindow, shows the dialog and passes back the
        /// nullable result of ShowDialog.
        /// </summary>
        public static bool? DisplayDialog(PreProtectionBrokenModel dialogModel)
        {
            ICustomDialogService dialogService = new CustomDialogService(Application.Current.MainWindow);
            dialogService.Register<WarningDialogBoxViewModel, Views.WarningWindow>();
            var winVM = new WarningDialogBoxViewModel(dialogModel);
            return dialogService.ShowDialog(winVM);
        }
        /// <summary>
        /// Picks the exit code for a finished driver operation from the command-line switches and
        /// the reboot flag, and every CloseApp call here asks for clean-up.
        /// </summary>
        public static async Task CloseWhenCompleteAsync(DeviceOperationType deviceOperationType, bool isRebootRequired)
        {
            // Applies only in auto-install start mode with a reboot pending; a null mode counts as
            // no match. The schedule call returns whether a resume at the completed stage was set
            // up, and only then does the app close with REBOOTING_SYSTEM.
            if ((SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches.AutoInstallMode?.Contains(
                Utilities.SpecialModeSelector.Modes.Constants.AutoInstallMode_InstallationStage_StartInstallation,
                StringComparison.OrdinalIgnoreCase) ?? false)
                && isRebootRequired
                && await GeneralHelpers.
                ConfigureRunOnceTaskForAutoInstallAsync(
                deviceOperationType,
                Utilities.SpecialModeSelector.Modes.Constants.AutoInstallMode_InstallationStage_Completed).
                ConfigureAwait(false))
            {
                AppShutdownManager.CloseApp(cleanUp: true, exitCode: WinExitCodes.REBOOTING_SYSTEM, reboot: true);
            }

            // With the RebootRequired switch the exit code is SUCCESS, whatever isRebootRequired
            // says.
            if (SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches.RebootRequired)
            {
                AppShutdownManager.CloseApp(cleanUp: true, exitCode: WinExitCodes.SUCCESS, reboot: true);
            }
            else
            {
                // For example, isRebootRequired true gives REBOOT_REQUIRED, and
                // false gives SUCCESS.
                var closeCode = isRebootRequired ? WinExitCodes.REBOOT_REQUIRED : WinExitCodes.SUCCESS;
                AppShutdownManager.CloseApp(cleanUp: true, closeCode, false); 
            }
        }

        /// <summary>
        /// Chooses the close path from the type of the current stage, with the cases checked in
        /// order.
        /// </summary>
        public async Task CloseAppAsync(object parameter)
        {
            try
            {
                var currentStage = CurrentInstallationStage;
                switch (currentStage)
                {
                    // A finished stage passes its operation type and its reboot need to
                    // CloseWhenCompleteAsync, which picks the exit code.
                    case DriverMainOperationCompleteViewModel driverMainOperationCompleteViewModel:
                        DeviceOperationType deviceOperationType = driverMainOperationCompleteViewModel.DeviceOperationType;
                        bool isRebootRequired = driverMainOperationCompleteViewModel.IsRebootRequired;
                        await CloseWhenCompleteAsync(deviceOperationType, isRebootRequired).ConfigureAwait(false);
                        break;
                    case ProgressBarViewModel _:
                        {
                            // Only an explicit Yes (true) closes the app; No or a dismissed dialog
                            // (false or null) leaves the installation running.
                            var cancelConfirmationWarningResult = DisplayAndGetCancelConfirmationWaringView();
                            if (cancelConfirmationWarningResult.HasValue && cancelConfirmationWarningResult.Value)
                            {
                                AppShutdownManager.CloseApp(cleanUp: true, exitCode: WinExitCodes.CLOSED_BY_USER, false);
                            }
                            break;
                        }
                    // Every other stage, including a null current stage, which matches neither
                    // type pattern, closes at once with CLOSED_BY_USER.
                    default:
                        AppShutdownManager.CloseApp(cleanUp: true, exitCode: WinExitCodes.CLOSED_BY_USER, false);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, and the app is closed with ERROR.
                Logger.Exception(ex, "Something went wrong while closing app.");
                AppShutdownManager.CloseApp(cleanUp: true, exitCode: WinExitCodes.ERROR, false);
            }
        }
        /// <summary>
        /// Runs the stage's before-display tasks in order, then shows the stage, then runs its
        /// after-display tasks. Any exception, including one for a null stage, is logged and
        /// swallowed. If it is thrown before the assignment, the current stage stays unchanged.
        /// A before-display task that shows another stage (e.g. an error page) keeps that stage.
        /// </summary>
        public async Task DisplayStageAsync(BaseViewModel installationStage)
        {
            try
            {
                BaseViewModel stageShownBeforeTasks = CurrentInstallationStage;
                //Before Tasks
                if (installationStage is IStageWithTasksBeforeDisplaying stageWithPreDisplayingTasks)
                {
                    // The tasks are awaited one at a time in list order. These awaits keep the
                    // captured context, so the stage assignment below resumes on the caller's
                    // context, typically the UI thread.
                    foreach (var displayTask in stageWithPreDisplayingTasks.BeforeDisplayingTasksAsync)
                    {
                        await displayTask();
                    }
                }

                if (CurrentInstallationStage != stageShownBeforeTasks)
                {
                    return;
                }

                CurrentInstallationStage = installationStage ?? throw new ArgumentNullException(nameof(installationStage));

                //After Tasks
                if (CurrentInstallationStage is IStageWithTasksAfterDisplaying StageWithPostDisplayingTasks)
                {
                    foreach (var displayTask in StageWithPostDisplayingTasks.AfterDisplayingTasksAsync)
                    {
                        await displayTask();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }
        /// <summary>
        /// Because the assignment pushes the current stage into PreviousInstallationStage, repeated
        /// calls alternate: with current B and previous A, one call gives current A and previous B.
        /// A null previous stage throws InvalidOperationException, which is logged and swallowed.
        /// </summary>
        public async Task DisplayPreviousStageAsync()
        {
            try
            {
                //Before Tasks
                if (PreviousInstallationStage is IStageWithTasksBeforeDisplaying stageWithPreDisplayingTasks)
                {
                    foreach (var displayTask in stageWithPreDisplayingTasks.BeforeDisplayingTasksAsync)
                    {
                        await displayTask();
                    }
                }

                CurrentInstallationStage =
                    PreviousInstallationStage ?? throw new InvalidOperationException($"{nameof(PreviousInstallationStage)} is NULL.");

                //After Tasks
                if (CurrentInstallationStage is IStageWithTasksAfterDisplaying StageWithPostDisplayingTasks)
                {
                    foreach (var displayTask in StageWithPostDisplayingTasks.AfterDisplayingTasksAsync)
                    {
                        // ConfigureAwait(false) lets the remaining after-display tasks resume off
                        // the captured context, for example on a thread-pool thread.
                        await displayTask().ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Standard dispose pattern: the flag turns repeat calls into no-ops, and the timer is
        /// disposed only when the call comes from Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    AdvertisementsChangeTimer?.Dispose();
                }
                _disposedValue = true;
            }
        }
        /// <summary>
        /// Builds a Yes/No confirmation from the cancellation texts and shows it through
        /// DisplayDialog.
        /// </summary>
        private static bool? DisplayAndGetCancelConfirmationWaringView()
        {
            var confirmationDialogModel = new PreProtectionBrokenModel()
            {
                Header = Core.Resources.Languages.Lang.UniversalDialogBox_InstallerProcessCancelationHeader,
                Description =
                    Core.Resources.Languages.Lang.UniversalDialogBox_DoYouWantToCancelInstallationQuestion,
            };
            confirmationDialogModel.IsYesButtonVisible = confirmationDialogModel.IsNoButtonVisible = true;
            return DisplayDialog(confirmationDialogModel);
        }
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// For each of the four visible steps this shows the bar, sets that step's flag and clears
        /// the other three. None only hides the bar and leaves the step flags as they were. An
        /// undefined enum value throws, so the stage setters above throw as well.
        /// </summary>
        private void SetLoadingBarStep(LoadingBarStepType loadingBarStep)
        {
            switch (loadingBarStep)
            {
                case LoadingBarStepType.PreInstall:
                    IsLoadingBar = IsPreInstallStep = true;
                    IsSetupStep = IsInstallStep = IsDoneStep = false;
                    break;
                case LoadingBarStepType.Setup:
                    IsLoadingBar = IsSetupStep = true;
                    IsPreInstallStep = IsInstallStep = IsDoneStep = false;
                    break;
                case LoadingBarStepType.Install:
                    IsLoadingBar = IsInstallStep = true;
                    IsPreInstallStep = IsSetupStep = IsDoneStep = false;
                    break;
                case LoadingBarStepType.Done:
                    IsLoadingBar = IsDoneStep = true;
                    IsPreInstallStep = IsSetupStep = IsInstallStep = false;
                    break;
                case LoadingBarStepType.None:
                    IsLoadingBar = false;
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }     
        #endregion
    }
}
