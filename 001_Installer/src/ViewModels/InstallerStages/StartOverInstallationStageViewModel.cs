/*
 * Offers repair, start over or close when existing drivers were found. Two constructor flags
 * choose the description and whether the repair button shows. Repair and start over each build a
 * ProgressBarViewModel on a pool thread, with different device sets and operation types, and hand
 * it to the main window.
 */
using System;
using System.Threading.Tasks;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities;
using Installer.Models;
using Installer.Models.Enums;
using Installer.Models.InstallationStages;
using Installer.MVVM.Common;
using Installer.Utilities;

namespace Installer.ViewModels.InstallerStages;

public class StartOverInstallationStageViewModel : BaseViewModel
{
	private readonly StartOverModel _startOverModel;

	public StartOverInstallationStageViewModel(bool isAnyDeviceCorrupted, bool wasAttemptToRepair)
	{
		_startOverModel = new StartOverModel();
		// The close command is bound directly to the main window singleton's CloseAppAsync.
		CloseAppCmd = new AsyncCommand<object?>(Utilities.SingletonBase<MainWindowViewModel>.Instance.CloseAppAsync);
		RepairCmd = new AsyncCommand(RepairAsync);
		StartOverCmd = new AsyncCommand(StartOverAsync);
		SetModel(isAnyDeviceCorrupted, wasAttemptToRepair);
	}

	public override LoadingBarStepType AssignedBarStepType => LoadingBarStepType.PreInstall;

	public IAsyncCommand<object?> CloseAppCmd { get; private set; }

	public IAsyncCommand RepairCmd { get; private set; }

	public IAsyncCommand StartOverCmd { get; private set; }

	public string StartOverDescription
	{
		get => _startOverModel.StartOverDescription ?? string.Empty;
		set
		{
			_startOverModel.StartOverDescription = value;
			OnPropertyChanged();
		}
	}

	public bool IsRepairButtonVisible
	{
		get => _startOverModel.IsRepairButtonVisible;
		set
		{
			_startOverModel.IsRepairButtonVisible = value;
			OnPropertyChanged();
		}
	}

	private static async Task RepairAsync()
	{
		// Repair covers only display devices whose drivers are currently in use, under the Repair
		// operation type.
		ProgressBarViewModel viewModelToDisplay = await Task.Run(() =>
			new ProgressBarViewModel(
				DeviceDataBundlesCollectionUtility.IntelDisplayDevicesSupportedByInstallerWithDriversInUse,
				DeviceOperationType.Repair))
			.ConfigureAwait(false);

		await Utilities.SingletonBase<MainWindowViewModel>.Instance.DisplayStageAsync(viewModelToDisplay).ConfigureAwait(true);
	}

	private static async Task StartOverAsync()
	{
		// Start over covers both display and audio devices supported by the installer, under the
		// StartOver operation type.
		ProgressBarViewModel viewModelToDisplay = await Task.Run(() =>
			new ProgressBarViewModel(
				DeviceDataBundlesCollectionUtility.DisplayAndAudioDevicesSupportedByInstaller,
				DeviceOperationType.StartOver))
			.ConfigureAwait(false);

		await Utilities.SingletonBase<MainWindowViewModel>.Instance.DisplayStageAsync(viewModelToDisplay).ConfigureAwait(true);
	}

	/// <summary>
	/// Writes to the model directly, so no change notification is raised; it runs inside the
	/// constructor. A corrupted device hides the repair button when a repair was already attempted,
	/// and shows it otherwise.
	/// </summary>
	private void SetModel(bool isAnyDeviceCorrupted, bool wasAttemptToRepair)
	{
		if (isAnyDeviceCorrupted && wasAttemptToRepair)
		{
			_startOverModel.IsRepairButtonVisible = false;
			_startOverModel.StartOverDescription = Lang.StillDriverIssuesView_Description;
		}
		else if (isAnyDeviceCorrupted && !wasAttemptToRepair)
		{
			_startOverModel.IsRepairButtonVisible = true;
			_startOverModel.StartOverDescription = Lang.CurrentDriverErrorView_DetectedSomeProblemsLabel;
		}
		else if (!isAnyDeviceCorrupted && !wasAttemptToRepair)
		{
			_startOverModel.IsRepairButtonVisible = false;
			_startOverModel.StartOverDescription = Lang.TheSameDriverInstallationView_Description;
		}
	}
}
