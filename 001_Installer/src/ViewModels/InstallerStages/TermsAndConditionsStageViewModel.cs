/*
 * Handles the terms screen. Agreeing moves on to driver preparation. Disagreeing returns to a new
 * start stage whose checkbox starts unticked. Both build the next view model on a pool thread,
 * then resume on the captured context to display it.
 */
using System.Threading.Tasks;
using Installer.Models.Enums;
using Installer.MVVM.Common;
using Installer.Utilities;

namespace Installer.ViewModels.InstallerStages;

public class TermsAndConditionsStageViewModel : BaseViewModel
{
	public TermsAndConditionsStageViewModel()
	{
		AgreeTermsCmd = new AsyncCommand(AgreeToTermsAsync);
		DisagreeTermsCmd = new AsyncCommand(DisagreeWithTermsAsync);
	}

	public override LoadingBarStepType AssignedBarStepType => LoadingBarStepType.PreInstall;

	public IAsyncCommand AgreeTermsCmd { get; }

	public IAsyncCommand DisagreeTermsCmd { get; }

	private static async Task AgreeToTermsAsync()
	{
		PreparingDriversStageViewModel viewModelToDisplay = await Task
			.Run(() => new PreparingDriversStageViewModel())
			.ConfigureAwait(false);

		await SingletonBase<MainWindowViewModel>.Instance.DisplayStageAsync(viewModelToDisplay).ConfigureAwait(true);
	}

	private static async Task DisagreeWithTermsAsync()
	{
		// The parameterless constructor uses the default false, so an earlier ticked state is not
		// carried back.
		StartStageViewModel viewModelToDisplay = await Task.Run(() =>
				new StartStageViewModel())
			.ConfigureAwait(false);

		await SingletonBase<MainWindowViewModel>.Instance.DisplayStageAsync(viewModelToDisplay).ConfigureAwait(true);
	}
}
