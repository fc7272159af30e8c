/*
 * Starts an external program or system command, optionally waits for it to exit, and turns the
 * outcome into an operation result. The constructor uses StandardProcess to build the start info,
 * and RunProcessFromCommandLine swaps in CommandLineProcess and turns waiting on. RunAsync calls
 * StartProcessAsync. That method asks the run method for a ProcessStartInfo, lets it verify that
 * info, starts the process and, when waiting, treats a nonzero exit code as failure. Every failure
 * there reaches RunAsync as an exception, which it maps to FatalFailure or FailureButContinue
 * through StopOnErrors. The reverse step is a StopProcessOperation for the same path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Process.ProcesRunMethod;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Process
{
    /// <summary>
    /// Operation which runs a process on the user system.
    /// </summary>
    public class RunProcessOperation : ProcessOperation, IReversibleOperationOnFailure, IReversibleOperationOnUninstall
    {
        /// <summary>
        /// Decides how FilePath and the arguments become a ProcessStartInfo and how that info is
        /// checked. It is not readonly because the factory below replaces it in an object
        /// initializer, which a readonly field would not allow.
        /// </summary>
        private IProcessRunMethod _processRunMethod;

        public RunProcessOperation(string binPath)
            : base(binPath)
        {
            _processRunMethod = new StandardProcess();
        }

        /// <summary>
        /// Use this method if you want to run a command on a system instead of a clean *.exe file.
        /// </summary>
        /// <param name="command">For example: net.exe or powershell.</param>
        /// <param name="commandArguments"></param>
        /// <returns></returns>
        public static RunProcessOperation RunProcessFromCommandLine(string command, string commandArguments = null)
        {
            if (string.IsNullOrWhiteSpace(command))
            {
                // Null, empty and whitespace-only commands are all rejected here. The exception
                // message is just the parameter name.
                throw new ArgumentException(nameof(command));
            }

            // The initializer runs after the constructor, so the StandardProcess set there is
            // replaced by CommandLineProcess. Waiting is forced on so that a nonzero exit code of
            // the command is reported as a failure.
            return new RunProcessOperation(command)
            {
                CommandLineArguments = commandArguments,
                WaitOnProcessClose = true,
                _processRunMethod = new CommandLineProcess()
            };
        }

        public string CommandLineArguments { get; set; }

        public bool WaitOnProcessClose { get; set; }

        public bool HideProcess { get; set; }

        /// <summary>
        /// This property has no setter and is never assigned in this class, so it stays false.
        /// </summary>
        public bool DisallowToRunAsReverse { get; }

        public override string OperationUiDescription =>
            string.Format(CultureInfo.InvariantCulture, Lang.OperationExecutor_RunProcessDescription, FilePath);

        public override string OperationLoggerDescription =>
            "Run the \"" + FilePath + "\" process";

        public override async Task<IOperationResult> RunAsync()
        {
            try
            {
                await StartProcessAsync().ConfigureAwait(false);
                OperationHasBeenExecuted = true;
                return ResultHelpers.GetGeneralResult(OperationResult.Success, RebootType, LoggerMessageOnSuccess);
            }
            catch (Exception e)
            {
                // With IgnoreErrors left false, StopOnErrors is true and the failure becomes
                // FatalFailure. With IgnoreErrors set, the installer continues.
                string resultMessage = "Problem with running the the " + FilePath + " process. Reason: " + e.Message + ".";
                return ResultHelpers.GetGeneralResult(StopOnErrors ? OperationResult.FatalFailure : OperationResult.FailureButContinue,
                    RebootType.NoReboot, resultMessage);
            }
        }

        public IList<DriverOperation> GetReverseOperations()
        {
            return new List<DriverOperation>
            {
                new StopProcessOperation(FilePath)
            };
        }

        #region Helpers

        private async Task StartProcessAsync()
        {
            // May throw.
            ProcessStartInfo si = _processRunMethod.GetProcessStartInfo(FilePath, CommandLineArguments ?? string.Empty);

            // The window style is changed only when hiding is requested. Otherwise the run
            // method's setting is kept.
            if (HideProcess)
            {
                si.WindowStyle = ProcessWindowStyle.Hidden;
            }
            
            try
            {
                _processRunMethod.VerifyProcessInfoBeforeRunning(si);
            }
            catch (Exception e)
            {
                // Any verification failure is rewrapped so that the message names the file path.
                throw new InvalidOperationException($"The {FilePath} process is in incorrect state. Details: {e.Message}.");
            }

            try
            {
                using var process = new System.Diagnostics.Process
                {
                    StartInfo = si
                };
                process.Start();
                // Without waiting, success only means Start returned. The exit code is never read.
                if (WaitOnProcessClose)
                {
                    await process.WaitForExitAsync().ConfigureAwait(false);
                    int exitCode = process.ExitCode;
                    if (exitCode != 0)
                    {
                        throw new InvalidOperationException($"Process returned with exit code: {exitCode}.");
                    }
                }
            }
            catch (Exception e)
            {
                // This also catches the exit-code exception thrown above. Exit code 3 therefore
                // yields "Cannot run the X process. Details: Process returned with exit code:
                // 3..".
                throw new InvalidOperationException($"Cannot run the {FilePath} process. Details: {e.Message}.");
            }
        }
        #endregion
    }
}
