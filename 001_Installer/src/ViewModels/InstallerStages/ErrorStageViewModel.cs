/*
 * Backs the installer's error page: an ErrorStageModel holds the header, description and button
 * map, which are exposed as bindable properties, and a command opens the default log file in
 * Notepad. The constructor stores the exception type and arguments along with an empty model. The
 * page's single before-display task asks ExceptionViewLoadingManager for the filled model and
 * raises change notifications for it. A failure while loading is only logged, and the page keeps
 * whatever the model held.
 */
using Installer.Core.Models.Enums;
using Installer.Core.Utilities.Logging;
using Installer.Models.Enums;
using Installer.Models.InstallationStages;
using Installer.MVVM.Common;
using Installer.Utilities.ExceptionViewManager;
using Installer.ViewModels.InstallerStages.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using static Installer.Core.Helpers.GeneralHelpers;
using static Installer.Core.Utilities.Logging.LoggerHelpers;

namespace Installer.ViewModels.InstallerStages
{
    public class ErrorStageViewModel : BaseViewModel, IStageWithTasksBeforeDisplaying
    {
        // PROPERTIES

        public override LoadingBarStepType AssignedBarStepType => LoadingBarStepType.None;

        /// <summary>
        /// Yields exactly one task, LoadExceptionModelAsync. The iterator is lazy, so a new
        /// delegate is produced each time the sequence is enumerated.
        /// </summary>
        public IEnumerable<Func<Task>> BeforeDisplayingTasksAsync
        {
            get
            {
                yield return LoadExceptionModelAsync;
            }
        }

        public HandledExceptionType HandledExceptionType { get; }

        public string ErrorStageHeaderText
        {
            get
            {
                return _errorStageModel.Header;
            }
            set
            {
                _errorStageModel.Header = value;
                OnPropertyChanged(nameof(ErrorStageHeaderText));
            }
        }
        public string ErrorStageDescription
        {
            get
            {
                return _errorStageModel.Description;
            }
            set
            {
                _errorStageModel.Description = value;
                OnPropertyChanged(nameof(ErrorStageDescription));
            }
        }
        /// <summary>
        /// Maps text keys to commands. The dictionary is handed out as-is, so adding or removing
        /// entries on it raises no OnPropertyChanged; only assigning a whole new dictionary does.
        /// </summary>
        public Dictionary<string, ICommand> ErrorStageButtonInfos
        {
            get
            {
                return _errorStageModel.Buttons;
            }
            set
            {
                _errorStageModel.Buttons = value;
                OnPropertyChanged(nameof(ErrorStageButtonInfos));
            }
        }

        // COMMANDS

        public IAsyncCommand OpenLogInNotepadCmd { get; private set; }


        // CONSTRUCTOR
        public ErrorStageViewModel(HandledExceptionType handledExceptionType, params object[] exceptionArgs)
        {
            HandledExceptionType = handledExceptionType;
            // A params array is null only when a caller passes null explicitly. A call such as new
            // ErrorStageViewModel(HandledExceptionType.InstallationFailed) gets an empty array and
            // passes this check.
            _exceptionArgs = exceptionArgs ?? throw new ArgumentNullException(nameof(exceptionArgs));
            _errorStageModel = new ErrorStageModel();
            OpenLogInNotepadCmd = new AsyncCommand(OpenLogInNotepadAsync);
        }

        // OTHER METHODS
        private async Task LoadExceptionModelAsync()
        {
            try
            {
                // The model is built on a worker thread, and ConfigureAwait(false) means the
                // property setters below may also run off the UI thread.
                // The loaded model replaces the one made in the constructor, so the setters below
                // only re-raise change notifications for values already stored.
                _errorStageModel = await Task.Run(() => ExceptionViewLoadingManager.GetLoadedExceptionModel(HandledExceptionType, _exceptionArgs))
                                              .ConfigureAwait(false);

                ErrorStageHeaderText = _errorStageModel.Header;
                ErrorStageDescription = _errorStageModel.Description;
                ErrorStageButtonInfos = _errorStageModel.Buttons;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }           
        }
        /// <summary>
        /// Does the file check and launch on a thread-pool thread. When the log file is absent, the
        /// command completes quietly without opening anything.
        /// </summary>
        private static Task OpenLogInNotepadAsync()
        {
            return Task.Run(() =>
            {
                if (File.Exists(DefaultLogFilePath))
                {
                    OpenFileInNotepad(DefaultLogFilePath);
                }
            });
        }

        // FIELDS
        private readonly object[] _exceptionArgs;
        /// <summary>
        /// Not readonly because LoadExceptionModelAsync replaces it with the loaded model.
        /// </summary>
        private ErrorStageModel _errorStageModel;
    }
}
