/*
 * Drives the first installer screen. It keeps the terms-accepted checkbox state in a StartModel,
 * and the constructor can start it ticked. One command moves on to driver preparation and another
 * opens the terms stage; each builds the next view model on a pool thread before asking the main
 * window to display it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Installer.Models;
using Installer.Models.Enums;
using Installer.Models.InstallationStages;
using Installer.MVVM.Common;
using Installer.Utilities;

namespace Installer.ViewModels.InstallerStages;

public class StartStageViewModel : BaseViewModel
{
	private readonly StartModel _startModel;

	public StartStageViewModel(bool isTermsConditionsFieldChecked = false)
	{
		_startModel = new StartModel
		{
			IsTermsConditionsFieldChecked = isTermsConditionsFieldChecked
		};

		DisplayPreparingDriverStageCmd = new AsyncCommand(DisplayPreparingDriverStageAsync);
		ShowTermsAndConditionsStageCmd = new AsyncCommand(ShowTermsAndConditionsStageAsync);
	}

	public override LoadingBarStepType AssignedBarStepType => LoadingBarStepType.PreInstall;

	/// <summary>
	/// Maps the link key "1" to the command that opens the terms stage. A new dictionary is built
	/// on every read.
	/// </summary>
	public Dictionary<string, ICommand> TermsConditions_LinkValues
		=> new()
		{
			{
				"1",
				ShowTermsAndConditionsStageCmd
			}
		};

	public ICommand DisplayPreparingDriverStageCmd { get; private set; }

	public ICommand ShowTermsAndConditionsStageCmd { get; private set; }

	public bool IsTermsConditionsFieldChecked
	{
		get => _startModel.IsTermsConditionsFieldChecked;
		set
		{
			_startModel.IsTermsConditionsFieldChecked = value;
			OnPropertyChanged();
		}
	}

	private static async Task DisplayPreparingDriverStageAsync()
	{
		PreparingDriversStageViewModel viewModelToDisplay = await Task
			.Run(() => new PreparingDriversStageViewModel())
			.ConfigureAwait(false);

		// ConfigureAwait(false) here means DisplayStageAsync may be called from the pool thread
		// that resumed the await.
		await SingletonBase<MainWindowViewModel>.Instance.DisplayStageAsync(viewModelToDisplay)
			.ConfigureAwait(false);
	}

	private static async Task ShowTermsAndConditionsStageAsync()
	{
		TermsAndConditionsStageViewModel viewModelToDisplay = await Task.Run(() =>
				new TermsAndConditionsStageViewModel())
			.ConfigureAwait(false);

		await SingletonBase<MainWindowViewModel>.Instance.DisplayStageAsync(viewModelToDisplay)
			.ConfigureAwait(false);
	}
}
