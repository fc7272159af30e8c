/*
 * Runs the installation progress screen. Before the screen is shown it loads the advertisement
 * model. After it is shown it yields three tasks in order: hook the shared advert timer, show the
 * first advert, then run the installation. The installation runs graphics devices first and audio
 * devices only if graphics succeeded, then picks the next stage from the combined result. Log
 * lines and status texts reach the view through observer callbacks that are marshalled to the UI
 * thread into one shared InstallationInProgressModel. The most recently created execution director
 * is kept so the cancel command can stop the phase in progress.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;
using Installer.Core.Models.Logging;
using Installer.Core.Models.StatusInformer;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Helpers;
using Installer.Models;
using Installer.Models.Enums;
using Installer.Models.Extensions;
using Installer.Models.InstallationStages;
using Installer.Models.StageHelpers.AdvertisementModels;
using Installer.MVVM.Common;
using Installer.Utilities;
using Installer.Utilities.BehaviourExecutor;
using Installer.ViewModels.InstallerStages.Interfaces;

namespace Installer.ViewModels.InstallerStages;

/// <summary>
/// Each bindable property below reads and writes _installProgressBarModel and raises
/// PropertyChanged in its setter, so the view always reflects the model state.
/// </summary>
public class ProgressBarViewModel : BaseViewModel, IStageWithTasksAfterDisplaying, IStageWithTasksBeforeDisplaying, ILoggerObserver, IInstallationStatusObserver
{
	private readonly InstallationInProgressModel _installProgressBarModel;
	/// <summary>
	/// Holds every candidate device, resolved lazily. Each installation phase awaits it and keeps
	/// only the devices whose matching INF type belongs to that phase.
	/// </summary>
	private readonly AsyncLazy<ICollection<DeviceDataBundle>> _operationDevices;
	private readonly DeviceOperationType _operationType;

	private string _currentAdvertFact = string.Empty;
	private BitmapImage? _currentAdvertImage;
	private string? _currentImageAdvertLink;
	private AdvertisementsModel? _advertsDuringInstallModel;

	/// <summary>
	/// Resolves to the same singleton instance that SubscribeToObserverSubjects registers with, so
	/// status notifications sent here also reach this view model.
	/// </summary>
	private static InstallationStatusInformer InstallationStatusInformer => Core.Utilities.SingletonBase<InstallationStatusInformer>.Instance;
	/// <summary>
	/// Stays null until the graphics phase starts. The audio phase replaces it, so cancellation
	/// always targets whichever director was created last.
	/// </summary>
	private BehaviourExecutionDirector? _executionDirector;

	public ProgressBarViewModel(AsyncLazy<ICollection<DeviceDataBundle>> operationDevices, DeviceOperationType deviceOperationType)
	{
		_operationType = deviceOperationType;
		_operationDevices = operationDevices;
		ShowHideInstallationDetailsCmd = new RelayCommand(ShowHideInstallationDetails);
		OpenBrowserWithAdvertLinkCmd = new RelayCommand<string?>(GeneralHelpers.OpenLinkInBrowser);
		CancelInstallationProcessCmd = new RelayCommand(CancelExecution);
		_installProgressBarModel = new InstallationInProgressModel();
		// Each new instance registers itself as an observer in its constructor, so log and status
		// callbacks can arrive before the view is displayed.
		SubscribeToObserverSubjects();
	}

	public override LoadingBarStepType AssignedBarStepType => LoadingBarStepType.Install;

	/// <summary>
	/// Returns None while the advert model is still null, which is the case until
	/// InitializeAdvertisementModelAsync has assigned it.
	/// </summary>
	public DisplayedAdvertsTypes DisplayedAdvertType
		=> _advertsDuringInstallModel?.DisplayedAdvertType ?? DisplayedAdvertsTypes.None;

	public ObservableCollection<LoggerMessage?> InstallationDetailsLines
	{
		// Each read builds a new ObservableCollection copied from the stored lines. The view
		// therefore gets a snapshot, and edits to that snapshot never reach the model.
		get => new(_installProgressBarModel.InstallationDetails);
		set
		{
			// Replaces the stored list with the given collection. Later Add calls in
			// ReactOnNewLogMessage then append to that collection.
			_installProgressBarModel.InstallationDetails = value;
			OnPropertyChanged();
		}
	}

	public bool IsInstallationCancelButtonVisible
	{
		get => _installProgressBarModel.IsInstallationCancelButtonVisible;
		set
		{
			// Raises no PropertyChanged when the value is unchanged, so repeated hides cause no
			// extra notifications.
			if (value == _installProgressBarModel.IsInstallationCancelButtonVisible)
			{
				return;
			}

			_installProgressBarModel.IsInstallationCancelButtonVisible = value;
			OnPropertyChanged();
		}
	}

	public string AdvertFactText
	{
		get => _currentAdvertFact ?? string.Empty;
		set
		{
			_currentAdvertFact = value;
			OnPropertyChanged();
		}
	}

	public string AdvertImageLink
	{
		get => _currentImageAdvertLink ?? string.Empty;
		set
		{
			_currentImageAdvertLink = value;
			OnPropertyChanged();
		}
	}

	public BitmapImage? AdvertBitmapImage
	{
		get => _currentAdvertImage;
		set
		{
			_currentAdvertImage = value;
			OnPropertyChanged();
		}
	}

	public int CurrentInstallationProgressPercent
	{
		get => _installProgressBarModel.CurrentProgressValue;
		set
		{
			_installProgressBarModel.CurrentProgressValue = value;
			OnPropertyChanged();
		}
	}

	public bool CurrentInstallationProgressIsIndeterminate
	{
		get => _installProgressBarModel.IsIndeterminate;
		set
		{
			_installProgressBarModel.IsIndeterminate = value;
			OnPropertyChanged();
		}
	}

	public bool AreInstallationDetailsDisplayed
	{
		get => _installProgressBarModel.AreInstallationDetailsDisplayed;
		set
		{
			_installProgressBarModel.AreInstallationDetailsDisplayed = value;
			OnPropertyChanged();
		}
	}

	public string CurrentInstallationStatusMessage
	{
		get => _installProgressBarModel.CurrentInstallationStatusMessage ?? string.Empty;
		private set
		{
			_installProgressBarModel.CurrentInstallationStatusMessage = value;
			OnPropertyChanged();
		}
	}

	public ICommand ShowHideInstallationDetailsCmd { get; }

	public ICommand OpenBrowserWithAdvertLinkCmd { get; }

	public ICommand CancelInstallationProcessCmd { get; }

	public IEnumerable<Func<Task>> AfterDisplayingTasksAsync
	{
		get
		{
			// The installation task comes last, so adverts are already showing and rotating while
			// the long-running installation is awaited.
			yield return InitializeDisplayingAdvertsAsync;
			yield return StartDisplayingAdvertsAsync;
			yield return StartExecutingInstallationAsync;
		}
	}

	public IEnumerable<Func<Task>> BeforeDisplayingTasksAsync
	{
		get
		{
			yield return InitializeAdvertisementModelAsync;
		}
	}

	/// <summary>
	/// Logger callbacks can arrive on any thread; the line is stored and the bound collection
	/// swapped on the UI thread, which alone reads and writes the stored lines.
	/// </summary>
	public void ReactOnNewLogMessage(LoggerMessage message)
	{
		// If there is no current application or dispatcher, the null-conditional calls skip the
		// delegate and the message is not recorded.
		Application.Current?.Dispatcher?.InvokeIfRequired(() =>
		{
			_installProgressBarModel.InstallationDetails.Add(message);
			// Reassigning the property raises PropertyChanged. This makes the view re-read the
			// getter and receive a fresh copy that includes the new line.
			InstallationDetailsLines = new ObservableCollection<LoggerMessage?>(_installProgressBarModel.InstallationDetails);
		});
	}

	public void ReactOnInstallationStatus(string status, params string[] messageParameters)
	{
		Application.Current?.Dispatcher?.InvokeIfRequired(() =>
		{
			// Only the status text is stored and displayed.
			CurrentInstallationStatusMessage = status;
		});
	}

	private void ShowHideInstallationDetails()
	{
		AreInstallationDetailsDisplayed = !AreInstallationDetailsDisplayed;
	}

	private void SubscribeToObserverSubjects()
	{
		Core.Utilities.SingletonBase<InstallationDetailsLogger>.Instance.RegisterObserver(this);
		Core.Utilities.SingletonBase<InstallationStatusInformer>.Instance.RegisterObserver(this);
		// A separate EventLogObserver is also registered with the status informer. No reference to
		// it is kept here.
		Core.Utilities.SingletonBase<InstallationStatusInformer>.Instance.RegisterObserver(new EventLogObserver());
	}

	private Task InitializeAdvertisementModelAsync()
	{
		return Task.Run(async () =>
		{
			// Assigns the model from a pool thread. DisplayedAdvertType and the advert tasks treat
			// a null model as having no adverts.
			_advertsDuringInstallModel = await AdvertisementsModel.CreateAsync().ConfigureAwait(false);
		});
	}

	private Task InitializeDisplayingAdvertsAsync()
	{
		return Task.Run(() =>
		{
			// The timer's Interval is in milliseconds, so the constant is converted from seconds.
			// For example, 10 seconds becomes 10000.
			Utilities.SingletonBase<MainWindowViewModel>.Instance.AdvertisementsChangeTimer.Interval = TimeSpan.FromSeconds(Constants.AdvertsChangeIntervalInSeconds)
				.TotalMilliseconds;
			// The Elapsed handler pushes its UI changes through the dispatcher, because the timer
			// event is not tied to the UI thread.
			Utilities.SingletonBase<MainWindowViewModel>.Instance.AdvertisementsChangeTimer.Elapsed += DisplayAnotherAdvert;
		});
	}

	private Task StartDisplayingAdvertsAsync()
	{
		return Task.Run(() =>
		{
			// Shows the first adverts before the timer starts, so something is visible immediately
			// instead of only after the first interval.
			_advertsDuringInstallModel?.SetAdvertsToFirstAvailableElements();

			if (_advertsDuringInstallModel != null)
			{
				SetCurrentAdvertsInUiThread(_advertsDuringInstallModel);
			}

			// The timer is started even when no model exists. In that case DisplayAnotherAdvert
			// does nothing on each tick.
			Utilities.SingletonBase<MainWindowViewModel>.Instance.AdvertisementsChangeTimer.Start();
		});
	}

	private async Task StartExecutingInstallationAsync()
	{
		// Reports the initializing status before any device work starts, so the status line
		// changes before the device list is awaited.
		InstallationStatusInformer.NotifyObservers(InstallationStatus.InitializingInstallation);

		try
		{
			ICollection<IOperationResult> gfxExecutorResults = await ExecuteGraphicsDevicesInstallationAsync()
				.ConfigureAwait(false);

			// Audio runs only when the combined graphics result is Success; otherwise the graphics
			// result alone decides which screen comes next.
			IOperationResult generalOperationResult = BehaviourExecutionDirector.GetGeneralProcessResult(gfxExecutorResults);

			// Example: if the graphics results combine to FatalFailure, audio is skipped and
			// FatalFailure selects the errors screen. If they combine to Success, audio results
			// are merged in and the combined result is computed again.
			if (generalOperationResult.OperationResult is OperationResult.Success)
			{
				ICollection<IOperationResult> audioExecutorResults = await ExecuteAudioDevicesInstallationIfNeededAsync()
					.ConfigureAwait(false);

				generalOperationResult = BehaviourExecutionDirector.GetGeneralProcessResult(gfxExecutorResults
					.Concat(audioExecutorResults)
					.ToList());
			}

			// ConfigureAwait(true) resumes on the captured context before the next stage is
			// requested.
			await DisplaySummaryResultViewAsync(generalOperationResult).ConfigureAwait(true);
		}
		catch (OperationCanceledException)
		{
			// A cancelled run is not logged as an exception. Both failure paths end on the errors
			// view with no return code.
			await DisplayDriverMainOperationErrorsViewAsync().ConfigureAwait(true);
		}
		catch (Exception ex)
		{
			Logger.Exception(ex);
			await DisplayDriverMainOperationErrorsViewAsync().ConfigureAwait(true);
		}
	}

	/// <summary>
	/// Maps a combined result to the next stage. Any exception falls back to the InstallationFailed
	/// error stage, so a caller always receives a view model.
	/// </summary>
	private async Task<BaseViewModel> GetViewModelOnFinalResultAsync(IOperationResult result)
	{
		try
		{
			BaseViewModel viewModelToDisplay;

			switch (result.OperationResult)
			{
				// A Success result that needs a reboot before continuing goes to the reboot screen rather than the
				// completion screen.
				case OperationResult.Success when result.Reboot is RebootType.BeforeContinuationReboot:
					viewModelToDisplay = await Task.Run(() => new ErrorStageViewModel(HandledExceptionType.RebootRequired))
						.ConfigureAwait(false);

					break;

				case OperationResult.FatalFailure:
					viewModelToDisplay = await Task.Run(() => GetViewModelOnFatalFailure(result)).ConfigureAwait(false);

					break;

				default:
					// Example: Success with FinalReboot skips the first case and arrives here with
					// shouldRebootOs true. Any other non-fatal result with no reboot requested
					// gets false.
					bool shouldRebootOs = result.Reboot is RebootType.BeforeContinuationReboot or RebootType.FinalReboot;

					viewModelToDisplay = new DriverMainOperationCompleteViewModel(_operationType, shouldRebootOs);

					break;
			}

			return viewModelToDisplay;
		}
		catch (Exception ex)
		{
			Logger.Exception(ex, "Something went wrong while getting view model of the final result.");
			return new ErrorStageViewModel(HandledExceptionType.InstallationFailed);
		}
	}

	private BaseViewModel GetViewModelOnFatalFailure(IOperationResult result)
	{
		try
		{
			// The Windows API return code is passed on only when the result is a DriverResult.
			// Other result types get the errors screen without a code.
			return result is DriverResult driverResult ?
				new DriverMainOperationErrorsViewModel(_operationType, driverResult.WinApiReturnCode) :
				new DriverMainOperationErrorsViewModel(_operationType);
		}
		catch (Exception ex)
		{
			Logger.Exception(ex, "Something went wrong while getting fatal failure view model.");
			return new ErrorStageViewModel(HandledExceptionType.InstallationFailed);
		}
	}

	private void DisplayAnotherAdvert(object? source, ElapsedEventArgs e)
	{
		// Advances to the next advert on the timer's thread and then hands the UI update to the
		// dispatcher.
		_advertsDuringInstallModel?.ChangeAdvert();

		if (_advertsDuringInstallModel != null)
		{
			SetCurrentAdvertsInUiThread(_advertsDuringInstallModel);
		}
	}

	private void SetCurrentAdvertsInUiThread(AdvertisementsModel advertisementsModel)
	{
		// Fact text and image are updated in one dispatcher call, so both change together.
		Application.Current.Dispatcher.InvokeIfRequired(() =>
		{
			SetAdvertFactText(advertisementsModel);
			SetAdvertImage(advertisementsModel);
		});
	}

	private void SetAdvertFactText(AdvertisementsModel advertisementsModel)
	{
		// When the current fact is null, the previous fact text stays on screen.
		if (advertisementsModel.CurrentAdvertFact != null)
		{
			AdvertFactText = advertisementsModel.CurrentAdvertFact.Description ?? string.Empty;
		}
	}

	private void SetAdvertImage(AdvertisementsModel advertisementsModel)
	{
		if (advertisementsModel.CurrentAdvertImageModel != null)
		{
			Stream imageStreamToDisplay = advertisementsModel.CurrentAdvertImageModel.ImageStream;
			// The same stream is read again each time its image is shown, so it is rewound first.
			// With the OnLoad cache option the whole image is read during EndInit, so the bitmap
			// does not depend on the stream afterwards.
			imageStreamToDisplay.Seek(0, SeekOrigin.Begin);
			var bitmapImage = new BitmapImage();
			bitmapImage.BeginInit();
			bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
			bitmapImage.StreamSource = imageStreamToDisplay;
			bitmapImage.EndInit();

			AdvertBitmapImage = bitmapImage;
			// An advert without a click URI gets an empty link.
			AdvertImageLink = advertisementsModel.CurrentAdvertImageModel.UriToClickAction?.ToString() ?? string.Empty;
		}
	}

	private void CancelExecution()
	{
		// Hides the button before anything else so cancellation is not requested twice. If no
		// director exists yet, only the button and the status line change.
		IsInstallationCancelButtonVisible = false;
		InstallationStatusInformer.NotifyObservers(InstallationStatus.RevertingDriverOperations);
		_executionDirector?.CancelExecution();
	}

	private async Task<ICollection<IOperationResult>> ExecuteGraphicsDevicesInstallationAsync()
	{
		// Graphics devices are those whose matching installer INF is a display INF file.
		List<DeviceDataBundle> gfxDevices = (await _operationDevices)
			.Where(d => d.MatchingInstallerInf is DisplayInfFile)
			.ToList();

		_executionDirector = BehaviourExecutionDirector.CreateInstance(gfxDevices, _operationType);
		return await _executionDirector.ExecuteInstallationProcessAsync().ConfigureAwait(false);
	}

	private async Task<ICollection<IOperationResult>> ExecuteAudioDevicesInstallationIfNeededAsync()
	{
		List<DeviceDataBundle> audioDevices = (await _operationDevices)
			.Where(d => d.MatchingInstallerInf is MediaInfFile { IsIntelAudioDriver : true })
			.ToList();

		if (audioDevices.Any())
		{
			_executionDirector = BehaviourExecutionDirector.CreateInstance(audioDevices, _operationType);
			return await _executionDirector.ExecuteInstallationProcessAsync().ConfigureAwait(false);
		}

		Logger.Message("No audio drivers to install.");
		// An empty list leaves the combined result decided by the graphics results alone.
		return new List<IOperationResult>();
	}

	private Task DisplayDriverMainOperationErrorsViewAsync()
	{
		return Utilities.SingletonBase<MainWindowViewModel>.Instance.DisplayStageAsync(new DriverMainOperationErrorsViewModel(_operationType));
	}

	private async Task DisplaySummaryResultViewAsync(IOperationResult generalOperationResult)
	{
		// GetViewModelOnFinalResultAsync catches its own exceptions, so this await yields a view
		// model to display.
		BaseViewModel viewModelToDisplay = await GetViewModelOnFinalResultAsync(generalOperationResult)
			.ConfigureAwait(false);

		await Utilities.SingletonBase<MainWindowViewModel>.Instance.DisplayStageAsync(viewModelToDisplay).ConfigureAwait(true);
	}
}
