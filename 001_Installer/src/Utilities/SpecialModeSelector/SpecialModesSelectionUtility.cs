/*
 * Picks at most one special startup mode from a fixed list, using each mode's MustBeExecuted
 * check, and runs it. StartSpecialModeIfNeeded shows the start window when the chosen mode needs
 * UI, runs the mode, stores its exit code in ExitCode and logs the outcome, then closes the app if
 * the mode asks for that. ExitCode is shared across these steps: an error already stored there,
 * such as a mode collision or a missing window, keeps the mode from running. IsAnyModeExecuting is
 * set to true once a mode starts.
 */
using Installer.Core.Models.Enums;
using Installer.Core.Utilities.Logging;
using Installer.Utilities.CommandLineArgsParser;
using Installer.Utilities.SpecialModeSelector.Modes;
using Installer.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Utilities.SpecialModeSelector
{
    public class SpecialModesSelectionUtility : SingletonBase<SpecialModesSelectionUtility>
    {
        /// <summary>
        /// Every MustBeExecuted flag is checked, in this list order; a mode is chosen only when
        /// exactly one flag is true.
        /// </summary>
        private readonly ICollection<IMode> _availableModes = new List<IMode>
        {
            new HelpMode(),
            new OnlyVersionMode(),
            new AutoInstallMode(),
            new PassiveMode(),
            new SilentMode(),
            new ExtractDriversMupMode()
        };

        /// <summary>
        /// Guards the flag behind IsAnyModeExecuting, so reads and writes from different threads
        /// see a consistent value.
        /// </summary>
        private readonly object _syncIsAnyModeExecuted = new object();
        private bool _isAnyModeExecuted;
        private IMode _modeToBeExecuted;

        public bool IsAnyModeExecuting
        {
            get
            {
                lock (_syncIsAnyModeExecuted)
                {
                    return _isAnyModeExecuted;
                }
            }
            set
            {
                lock (_syncIsAnyModeExecuted)
                {
                    _isAnyModeExecuted = value;
                }
            }
        }

        /// <summary>
        /// Holds the enum's default value until something sets it. A mode runs only while ExitCode
        /// equals SUCCESS.
        /// </summary>
        public WinExitCodes ExitCode { get; set; }

        /// <summary>
        /// Cached only when exactly one mode applies. With several modes, sets ExitCode to
        /// ERROR_BAD_COMMAND and returns null; with none, returns null. A null result is not
        /// cached, so every read re-evaluates the modes and re-logs a collision.
        /// </summary>
        public IMode ModeToBeExecuted
        {
            get
            {
                if (_modeToBeExecuted == null)
                {
                    var operationalModes = _availableModes
                        .Where(mode => mode.MustBeExecuted)
                        .ToList() ?? new List<IMode>();

                    if (operationalModes.Count > 1)
                    {
                        LoggerHelpers.AddMessageWithLoggingStart();

                        var modeNames = operationalModes
                            .Select(m => m?.ToString() ?? "NULL")
                            .ToList() ?? new List<string>();

                        var modes = string.Join(',', modeNames);
                        Logger.Error($"There is more than one special mode to be activated. Only one mode can be activated. Modes = {modes ?? "NULL"}");

                        ExitCode = WinExitCodes.ERROR_BAD_COMMAND;
                        return null;
                    }

                    if (operationalModes.Count == 0)
                    {
                        return null;
                    }

                    _modeToBeExecuted = operationalModes.FirstOrDefault();
                }

                return _modeToBeExecuted;
            }
        }

        /// <summary>
        /// Being async void, this method cannot be awaited, and callers never see its exceptions;
        /// they are caught, logged and turned into ExitCode ERROR. The UI step runs first, so a
        /// missing window sets ERROR and skips the mode, but ShutdownAppIfNeeded still runs.
        /// </summary>
        public async void StartSpecialModeIfNeeded(StartWindow startWindow)
        {
            try
            {
                StartUIIfNeeded(startWindow);

                // Example: when two modes report MustBeExecuted, ModeToBeExecuted returns null and
                // sets ERROR_BAD_COMMAND, so nothing runs.
                if (ModeToBeExecuted != null && ExitCode == WinExitCodes.SUCCESS)
                {
                    IsAnyModeExecuting = true;
                    Logger.Message(ModeToBeExecuted.LogOnStartMessage);

                    // ConfigureAwait(true) resumes on the captured context, so the logging and
                    // shutdown that follow run there.
                    ExitCode = await ModeToBeExecuted.ExecuteModeAsync().ConfigureAwait(true);
                    // OPERATION_ALREADY_RUNNING is logged as success.
                    Logger.Message(ExitCode == WinExitCodes.SUCCESS || ExitCode == WinExitCodes.OPERATION_ALREADY_RUNNING ?
                        ModeToBeExecuted.LogOnSuccessMessage :
                        ModeToBeExecuted.LogOnFailureMessage);
                }

                // Runs whether or not a mode ran. With no mode chosen it does nothing.
                ShutdownAppIfNeeded();
            }
            catch (Exception e)
            {
                Logger.Exception(e, $"Something went wrong while starting special mode. Mode = {ModeToBeExecuted?.ToString() ?? "NULL"}");
                ExitCode = WinExitCodes.ERROR;
            }
        }

        private void StartUIIfNeeded(StartWindow startWindow)
        {
            try
            {
                // A missing window is logged and sets ExitCode to ERROR, which stops the mode
                // from running.
                if (ModeToBeExecuted?.NeedsUI == true)
                {
                    if (startWindow == null)
                    {
                        throw new InvalidOperationException("Cannot start special mode with User Interface. StartWindow is NULL.");
                    }

                    startWindow?.Show();
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, $"Something went wrong while starting user interface for special mode. Mode = {ModeToBeExecuted?.ToString() ?? "NULL"}");
                ExitCode = WinExitCodes.ERROR;
            }
        }

        private void ShutdownAppIfNeeded()
        {
            try
            {
                if (ModeToBeExecuted?.AfterExecutionNeedsClosing == true)
                {
                    // The RebootRequired switch, treated as false when the switches are missing,
                    // is passed on to the app shutdown.
                    bool shutDownRequired = SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches?.RebootRequired == true;
                    AppShutdownManager.CloseApp(true, ExitCode, shutDownRequired);
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, $"Something went wrong while shutting down application for special mode. Mode = {ModeToBeExecuted?.ToString() ?? "NULL"}");
            }
        }
    }
}
