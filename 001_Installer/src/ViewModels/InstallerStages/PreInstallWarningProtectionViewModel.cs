/*
 * Shows one warning page per IWarningPreInstallProtector in the given collection before
 * installation continues. The before-display task loads the first protector's
 * PreProtectionBrokenModel into the bindable header, description and button-visibility properties.
 * Yes and Ok advance to the next protector, or to the update stage after the last one. No shows an
 * error page of the current protector's ExceptionTypeWhenCannotContinue, while Close and Cancel
 * shut the app with CLOSED_BY_USER. Failures in Yes or No are logged and replaced by an
 * InstallationFailed error page; failures while loading a model are only logged.
 */
using Installer.Core.Models.Enums;
using Installer.Core.Utilities.Logging;
using Installer.Models.Enums;
using Installer.Models.InstallationStages;
using Installer.MVVM.Common;
using Installer.Utilities;
using Installer.Utilities.PreInstallViewManager.WarningProtection.Protectors;
using Installer.ViewModels.InstallerStages.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.ViewModels.InstallerStages
{
    public class PreInstallWarningProtectionViewModel : BaseViewModel, IStageWithTasksBeforeDisplaying
    {
        // PROPERTIES
        public IRelayCommand CloseAppCmd { get; }
        public IAsyncCommand YesCmd { get; }
        public IAsyncCommand NoCmd { get; }
        /// <summary>
        /// OkCmd runs the same YesAsync as YesCmd, so Ok either advances to the next protector or
        /// finishes.
        /// </summary>
        public IAsyncCommand OkCmd { get; }
        /// <summary>
        /// Identical to CloseAppCmd: cleanup runs, exit code CLOSED_BY_USER, no reboot.
        /// </summary>
        public IRelayCommand CancelCmd { get; }

        public string HeaderText
        {
            get
            {
                // A null header is read as an empty string, so this getter never returns null.
                return _preProtectionBrokenModel.Header ?? string.Empty;
            }
            set
            {
                _preProtectionBrokenModel.Header = value;
                OnPropertyChanged(nameof(HeaderText));
            }
        }
        public string DescriptionText
        {
            get
            {
                return _preProtectionBrokenModel.Description ?? string.Empty;
            }
            set
            {
                _preProtectionBrokenModel.Description = value;
                OnPropertyChanged(nameof(DescriptionText));
            }
        }

        /// <summary>
        /// Each of the four visibility flags is overwritten by LoadModel whenever another
        /// protector's model is loaded.
        /// </summary>
        public bool IsYesButtonVisible
        {
            get
            {
                return _preProtectionBrokenModel.IsYesButtonVisible;
            }
            set
            {
                _preProtectionBrokenModel.IsYesButtonVisible = value;
                OnPropertyChanged(nameof(IsYesButtonVisible));
            }
        }
        public bool IsNoButtonVisible
        {
            get
            {
                return _preProtectionBrokenModel.IsNoButtonVisible;
            }
            set
            {
                _preProtectionBrokenModel.IsNoButtonVisible = value;
                OnPropertyChanged(nameof(IsNoButtonVisible));
            }
        }
        public bool IsCancelButtonVisible
        {
            get
            {
                return _preProtectionBrokenModel.IsCancelButtonVisible;
            }
            set
            {
                _preProtectionBrokenModel.IsCancelButtonVisible = value;
                OnPropertyChanged(nameof(IsCancelButtonVisible));
            }
        }
        public bool IsOkButtonVisible
        {
            get
            {
                return _preProtectionBrokenModel.IsOkButtonVisible;
            }
            set
            {
                _preProtectionBrokenModel.IsOkButtonVisible = value;
                OnPropertyChanged(nameof(IsOkButtonVisible));
            }
        }
        public IEnumerable<Func<Task>> BeforeDisplayingTasksAsync
        {
            get
            {
                yield return LoadFirstProtectorModelAsync;
            }
        }
        public override LoadingBarStepType AssignedBarStepType => LoadingBarStepType.PreInstall;

        // CONSTRUCTOR
        public PreInstallWarningProtectionViewModel(BaseViewModel previousViewModel, ICollection<IWarningPreInstallProtector> protectorsToDisplay)
        {
            // Created once and readonly; each protector's values are copied into it through the
            // property setters, so every change raises a notification.
            _preProtectionBrokenModel = new PreProtectionBrokenModel();           
            _previousViewModel = previousViewModel;
            // Held by reference and read by position with First and ElementAt. An empty collection
            // makes First throw in LoadFirstProtectorModelAsync, which is only logged, so the page
            // shows empty text.
            _protectorsToDisplay = protectorsToDisplay;

            CloseAppCmd = new RelayCommand
            (
                () => AppShutdownManager.CloseApp(cleanUp: true, WinExitCodes.CLOSED_BY_USER, reboot: false)
            );

            YesCmd = new AsyncCommand(YesAsync);
            NoCmd = new AsyncCommand(NoAsync);
            OkCmd = new AsyncCommand(YesAsync);
            CancelCmd = new RelayCommand
            (
                () => AppShutdownManager.CloseApp(cleanUp: true, WinExitCodes.CLOSED_BY_USER, reboot: false)
            );
        }

        // OTHER METHODS
        private static Task DisplayUpdateStageViewAsync()
        {
            return MainWindowViewModel.Instance.DisplayStageAsync(new UpdateInstallationStageViewModel());
        }
        /// <summary>
        /// A null model becomes an exception here. The Load methods catch it, so the index is not
        /// advanced and no properties are changed.
        /// </summary>
        private static PreProtectionBrokenModel GetPreProtectionBrokenModelOrStopIfNull(IWarningPreInstallProtector protector)
        {
            PreProtectionBrokenModel brokenProtectionModel = protector.CreateProtectorModel();

            if (brokenProtectionModel is null)
            {
                throw new InvalidOperationException($"{nameof(IWarningPreInstallProtector)} is NULL.");
            }

            return brokenProtectionModel;
        }

        private async Task YesAsync()
        {
            try
            {
                // Example: with 3 protectors at index 1, 3 > 2 loads the third protector; at index
                // 2, 3 > 3 is false, so the update stage is shown.
                if (_protectorsToDisplay.Count > _indexOfCurrentDisplayedProtector + 1)
                {
                    // A load failure is swallowed inside LoadNextProtectorModelAsync, so the index
                    // stays put and the current page remains on screen.
                    await LoadNextProtectorModelAsync().ConfigureAwait(true);
                }
                else
                {
                    await DisplayUpdateStageViewAsync().ConfigureAwait(true);
                }
            }
            catch(Exception ex)
            {
                Logger.Exception(ex, "Something went wrong while displaying warning protection on user confirmation. (\"Yes\" button click).");
                // No extra arguments are passed, so the error page receives an empty exceptionArgs
                // array.
                await MainWindowViewModel.Instance
                                         .DisplayStageAsync(new ErrorStageViewModel(HandledExceptionType.InstallationFailed))
                                         .ConfigureAwait(true);
            }
        }
        private async Task NoAsync()
        {
            try
            {
                // The result is null only when the lookup at the current index threw. Turning that
                // null into an exception routes it to the generic failure page below.
                HandledExceptionType? errorTypeOrNull = GetErrorTypeOfCurrentDisplayingProtectorModel();

                if (errorTypeOrNull is null)
                {
                    throw new InvalidOperationException("The current protector model is NULL");
                }

                HandledExceptionType errorType = errorTypeOrNull.Value;

                // The page depends on which protector is current; after one successful Yes, this
                // uses the second protector's ExceptionTypeWhenCannotContinue.
                await MainWindowViewModel.Instance.DisplayStageAsync(new ErrorStageViewModel(errorType)).ConfigureAwait(true);

            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong while displaying warning protection on failure. (\"No\" button click).");
                await MainWindowViewModel.Instance
                                         .DisplayStageAsync(new ErrorStageViewModel(HandledExceptionType.InstallationFailed))
                                         .ConfigureAwait(true);
            }
        }

        private Task LoadFirstProtectorModelAsync()
        {
            // Runs on the thread pool, so the property-change notifications raised by LoadModel
            // come from a worker thread.
            return Task.Run(() => 
            {
                try
                {
                    IWarningPreInstallProtector currentProtector = _protectorsToDisplay.First();
                    LoadModel(currentProtector);

                    // Set only after LoadModel succeeds; if the first load fails, the field still
                    // holds its default of 0.
                    _indexOfCurrentDisplayedProtector = 0;
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex, $"Something went wrong while loading first model in {nameof(PreInstallWarningProtectionViewModel)}.");
                }
            });
        }
        private Task LoadNextProtectorModelAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    IWarningPreInstallProtector nextProtector = _protectorsToDisplay.ElementAt(_indexOfCurrentDisplayedProtector + 1);
                    LoadModel(nextProtector);

                    // Incremented after loading, so the index always names the protector whose
                    // text was last loaded successfully. A failed load leaves it on the previous
                    // protector.
                    _indexOfCurrentDisplayedProtector++;
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex, $"Something went wrong while loading next protector model.");
                }
            });
        }

        private HandledExceptionType? GetErrorTypeOfCurrentDisplayingProtectorModel()
        {
            try
            {
                // ElementAt throws for an index out of range, and the catch below turns that into
                // null.
                return _protectorsToDisplay.ElementAt(_indexOfCurrentDisplayedProtector).ExceptionTypeWhenCannotContinue;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, $"Something went wrong while getting error model of current displaying protector model.");
                return null;
            }
        }
        /// <summary>
        /// Assigns through the properties rather than replacing the model, so each value raises
        /// OnPropertyChanged. Header and Description are coalesced to empty strings.
        /// </summary>
        private void LoadModel(IWarningPreInstallProtector protector)
        {
            PreProtectionBrokenModel nextModel = GetPreProtectionBrokenModelOrStopIfNull(protector);

            HeaderText = nextModel.Header ?? string.Empty;
            DescriptionText = nextModel.Description ?? string.Empty;
            IsYesButtonVisible = nextModel.IsYesButtonVisible;
            IsNoButtonVisible = nextModel.IsNoButtonVisible;
            IsCancelButtonVisible = nextModel.IsCancelButtonVisible;
            IsOkButtonVisible = nextModel.IsOkButtonVisible;
        }

        // FIELDS
        private readonly PreProtectionBrokenModel _preProtectionBrokenModel;
        private readonly BaseViewModel _previousViewModel;
        private readonly ICollection<IWarningPreInstallProtector> _protectorsToDisplay;
        /// <summary>
        /// Zero-based position of the protector currently shown; it starts at 0 by default.
        /// </summary>
        private int _indexOfCurrentDisplayedProtector;      
    }
}
