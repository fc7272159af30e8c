/*
 * Backs the driver-selection step: a details flag stored in a DriverIDSelectingModel and exposed
 * for binding, plus a command that moves on to the update stage, whose view model is built by
 * Task.Run and then passed to MainWindowViewModel.Instance.DisplayStageAsync.
 */
using Installer.Models.Enums;
using Installer.Models.InstallationStages;
using Installer.MVVM.Common;
using Installer.Utilities;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Installer.ViewModels.InstallerStages
{
    public class DriverIdSelectionStageViewModel : BaseViewModel
    {
        #region Properties
        private readonly DriverIDSelectingModel _driverIdSelectingModel;
        #endregion

        public override LoadingBarStepType AssignedBarStepType => LoadingBarStepType.Setup;

        public DriverIdSelectionStageViewModel()
        {
            _driverIdSelectingModel = new DriverIDSelectingModel();
            CollapseDriversListCmd = new RelayCommand(ShowDriverDetails);
            GoToUpdateStageAsyncCmd = new AsyncCommand(GoToUpdateStageAsync);
        }

        #region Commands and command methods

        public IRelayCommand CollapseDriversListCmd { get; private set; }


        /// <summary>
        /// Shows the driver details; the command only ever shows them and never hides them again.
        /// </summary>
        private void ShowDriverDetails()
        {
            IsDriverDetailsVisible = true;
        }

        public IAsyncCommand GoToUpdateStageAsyncCmd { get; private set; }

        /// <summary>
        /// Static, so it reads no instance state; the update stage's view model is constructed off
        /// the calling thread before it is displayed.
        /// </summary>
        private async static Task GoToUpdateStageAsync()
        {
            var updateStageVM = await Task.Run(() =>
             {
                 return new UpdateInstallationStageViewModel();
             }).ConfigureAwait(false);

            await MainWindowViewModel.Instance.DisplayStageAsync(updateStageVM).ConfigureAwait(false);
        }

        #endregion

        public bool IsDriverDetailsVisible
        {
            // No separate field: the model is the only store of this flag.
            get => _driverIdSelectingModel.IsDetailsInfoVisible;
            set
            {
                // Returning early on an unchanged value keeps PropertyChanged from firing on
                // repeated writes, such as a second ShowDriverDetails call.
                if (value == _driverIdSelectingModel.IsDetailsInfoVisible)
                {
                    return;
                }

                _driverIdSelectingModel.IsDetailsInfoVisible = value;
                OnPropertyChanged(nameof(IsDriverDetailsVisible));
            }
        }
    }
}
