/*
 * Drives the uninstall stage. Before the stage is shown, SetUninstallModelAsync picks one of three
 * outcomes: an error stage when there are no devices, a forced-uninstall message for one device,
 * or a selectable device list for several. The devices sit in an observable collection, and a
 * property change on any item is re-raised as a change of the whole list. The uninstall command
 * can run only while some device is selected. Running it builds a lazily evaluated device list and
 * hands it to a new progress-bar stage, shown through the shared main window view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Models.Enums;
using Installer.Models.InstallationStages;
using Installer.Models.StageHelpers;
using Installer.MVVM.Common;
using Installer.Utilities;
using Installer.ViewModels.InstallerStages.Interfaces;

namespace Installer.ViewModels.InstallerStages
{
    public class UninstallStageViewModel : BaseViewModel, IStageWithTasksBeforeDisplaying
    {
        /// <summary>
        /// Backing state for the three view properties below. Each setter writes it and raises
        /// PropertyChanged; SetUninstallModelAsync writes it directly.
        /// </summary>
        private readonly UninstallModel _uninstallModel;

        private readonly ICollection<DeviceToUninstall> _devicesToUninstall;

        #region Properties

        public override LoadingBarStepType AssignedBarStepType => LoadingBarStepType.PreInstall;

        #endregion Properties

        public UninstallStageViewModel(ICollection<DeviceToUninstall> devicesToUninstall)
        {
            // Null throws ArgumentNullException. An empty collection is accepted and turned into
            // the error stage by SetUninstallModelAsync.
            _devicesToUninstall = devicesToUninstall ?? throw new ArgumentNullException(nameof(devicesToUninstall));

            _uninstallModel = new UninstallModel();
            AvailableDevicesToUninstall = new TrulyObservableCollection<DeviceToUninstall>(_devicesToUninstall);
            // Only collection changes made after this line reach the handler. The devices passed
            // to the constructor are not routed through it.
            AvailableDevicesToUninstall.CollectionChanged += Items_CollectionChanged;

            SwitchSpecificDeviceToUninstallCheckboxCmd = new RelayCommand<DeviceToUninstall>(SwitchSpecificDeviceToUninstallCheckbox);
            // CanUninstallDrivers is the can-execute predicate, so the command reports false while
            // nothing is selected.
            UninstallDriverCmd = new AsyncCommand(UninstallDriversAsync, CanUninstallDrivers);
            CloseAppCmd = new AsyncCommand<object>(obj => Utilities.SingletonBase<MainWindowViewModel>.Instance.CloseAppAsync(obj));
        }

        #region IDE prompted to simply-sit-here properties

        public IRelayCommand<DeviceToUninstall> SwitchSpecificDeviceToUninstallCheckboxCmd { get; private set; }

        public IAsyncCommand UninstallDriverCmd { get; private set; }

        public IAsyncCommand<object> CloseAppCmd { get; private set; }

        #endregion

        public string UninstallDescription
        {
            // A null description reads as an empty string.
            get => _uninstallModel.UninstallDescription ?? string.Empty;
            set
            {
                _uninstallModel.UninstallDescription = value;
                OnPropertyChanged(nameof(UninstallDescription));
            }
        }

        public bool IsUninstallMessageVisible
        {
            get => _uninstallModel.IsUninstallMessageVisible;
            set
            {
                _uninstallModel.IsUninstallMessageVisible = value;
                OnPropertyChanged(nameof(IsUninstallMessageVisible));
            }
        }

        public bool IsSelectionOfDevicesVisible
        {
            get => _uninstallModel.IsSelectionOfDevicesVisible;
            set
            {
                _uninstallModel.IsSelectionOfDevicesVisible = value;
                OnPropertyChanged(nameof(IsSelectionOfDevicesVisible));
            }
        }

        public TrulyObservableCollection<DeviceToUninstall> AvailableDevicesToUninstall { get; }

        #region IStageWithTasksBeforeDisplaying implementation

        public IEnumerable<Func<Task>> BeforeDisplayingTasksAsync
        {
            get
            {
                // The only pre-display task, which chooses how the stage presents itself based on
                // the device count.
                yield return SetUninstallModelAsync;
            }
        }

        #endregion IStageWithTasksBeforeDisplaying implementation

        #region Commands' logic

        private async Task UninstallDriversAsync()
        {
            // The factory runs only when the lazy value is first awaited. The set of selected
            // devices is therefore read at that moment, not when the command is invoked.
            var selectedDevicesToUninstall =
                new AsyncLazy<ICollection<DeviceDataBundle>>(async () => {
                    var selectedDevices =
                        (from dev in AvailableDevicesToUninstall
                         where dev.IsSelected
                         select dev.DeviceData).ToList();

                    var devicesToUninstall = new List<DeviceDataBundle>();
                    // The selection is captured before this await. After it, the continuation may
                    // run off the calling thread, but it only builds a local list.
                    var audioDevices = await DeviceDataBundlesCollectionUtility.AudioDevicesSupportedByInstallerWithDriverInUse.ConfigureAwait(false);

                    devicesToUninstall.AddRange(selectedDevices);
                    // Selected devices come first and in-use audio devices are appended as is. For
                    // example, two selected devices plus one audio device give a list of three.
                    devicesToUninstall.AddRange(audioDevices);

                    return devicesToUninstall;
                });


            // The progress stage is constructed on the thread pool and receives the lazy list
            // unevaluated, with Uninstallation as its operation type.
            var progressBarStage = await Task.Run(() => new ProgressBarViewModel(
                selectedDevicesToUninstall,
                DeviceOperationType.Uninstallation)).ConfigureAwait(false);

            await Utilities.SingletonBase<MainWindowViewModel>.Instance.DisplayStageAsync(progressBarStage).ConfigureAwait(true);
        }

        /// <summary>
        /// An empty collection also gives false, because Any finds no match.
        /// </summary>
        private bool CanUninstallDrivers()
            => AvailableDevicesToUninstall.Any(dev => dev.IsSelected);

        #endregion

        private static void SwitchSpecificDeviceToUninstallCheckbox(DeviceToUninstall deviceToUninstall)
            => deviceToUninstall.IsSelected = !deviceToUninstall.IsSelected;

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Attaches Item_PropertyChanged to every non-null item listed in the change arguments,
            // taking NewItems when present and otherwise OldItems.
            foreach (INotifyPropertyChanged item in e.NewItems ?? e.OldItems)
            {
                if (item is not null)
                {
                    item.PropertyChanged += Item_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Any property change on a device, such as toggling IsSelected, is reported as a change of
        /// AvailableDevicesToUninstall.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
            => OnPropertyChanged(nameof(AvailableDevicesToUninstall));

        #region Stage initializer after displaying

        private async Task SetUninstallModelAsync()
        {
            try
            {
                // No devices: the error stage replaces this one, and the visibility flags stay
                // untouched.
                if (AvailableDevicesToUninstall.Count == 0)
                {
                    await Utilities.SingletonBase<MainWindowViewModel>.Instance
                        .DisplayStageAsync(new ErrorStageViewModel(HandledExceptionType.NoDriverToUninstallFound))
                        .ConfigureAwait(true);

                    return;
                }

                // Exactly one device: no selection list is offered, only the forced-uninstall
                // message.
                if (AvailableDevicesToUninstall.Count == 1)
                {
                    _uninstallModel.IsUninstallMessageVisible = true;
                    _uninstallModel.UninstallDescription = Lang.UninstallView_ForcedDriverUninstallLabel;

                    return;
                }

                // Several devices: the selection list is shown and the message is hidden.
                if (AvailableDevicesToUninstall.Count > 1)
                {
                    _uninstallModel.IsSelectionOfDevicesVisible = true;
                    _uninstallModel.IsUninstallMessageVisible = false;
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed, so this pre-display task completes instead
                // of faulting.
                Logger.Exception(e, "Something went wrong while setting uninstall stage model.");
            }
        }

        #endregion
    }
}
