/*
 * Stops a running program whose executable matches FilePath. RunAsync does nothing when that file
 * is absent from disk. Otherwise it scans all processes, kills the first one whose main module
 * path equals FilePath, and waits for it to exit. VerifyOperationResults scans again and throws if
 * any match is still running while StopOnErrors is true. Processes whose main module cannot be
 * read never count as matches.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Process
{
	public class StopProcessOperation : ProcessOperation, IVerifiableOperation
	{
		/// <summary>
		/// These codes are matched in IsProcessToBeStopped, so processes that cannot be inspected,
		/// or that have already exited, count as non-matches instead of failing the scan.
		/// </summary>
		private const int Win32ExceptionUnableToEnumerateProcessModulesErrorCode = -2147467259;
		private const int Win32ExceptionAccessIsDeniedErrorCode = 5;
		private const int InvalidOperationExceptionProcessHasExitedHResult = -2146233079;

		public StopProcessOperation(string binPath)
			: base(binPath)
		{
		}

		public override string OperationUiDescription =>
			string.Format(CultureInfo.InvariantCulture, Lang.OperationExecutor_StopProcessDescription, FilePath);

		public override string OperationLoggerDescription => "Stop the \"" + FilePath + "\" process";

		public override async Task<IOperationResult> RunAsync()
		{
			try
			{
				// If the executable is not on disk, nothing is stopped, the step is not marked
				// executed, and Success is returned.
				if (NoNeedToStopProcess())
				{
					return ResultHelpers.GetGeneralResult(OperationResult.Success, RebootType,
						DriverOperation.LoggerMessageOnSuccess);
				}

				// Only the first match is stopped. Other instances keep running, and verification
				// then throws for them when StopOnErrors is true.
				var processToStop = System.Diagnostics.Process
					.GetProcesses()
					.ToList()
					.FirstOrDefault(IsProcessToBeStopped);
				// When no process matches, the run still reports Success but is not marked
				// executed.
				if (processToStop != null)
				{
					await StopProcessAsync(processToStop).ConfigureAwait(false);
					OperationHasBeenExecuted = true;
				}

				return ResultHelpers.GetGeneralResult(OperationResult.Success, RebootType,
					DriverOperation.LoggerMessageOnSuccess);
			}
			catch (Exception exception)
			{
				string errorMessage = $"There was a problem with stopping process. Reason: {exception.Message}.";
				var procedureResult = StopOnErrors ? OperationResult.FatalFailure : OperationResult.FailureButContinue;
				return ResultHelpers.GetGeneralResult(procedureResult, RebootType.NoReboot, errorMessage);
			}
		}

		public void VerifyOperationResults()
		{
			if (ProcessStillRunsButShouldNot())
			{
				throw new DriverOperationException($"The '{FilePath}' process is still running.");
			}
		}

		private bool ProcessStillRunsButShouldNot()
		{
			// This is false whenever IgnoreErrors is set, however many matches are running.
			return System.Diagnostics.Process.GetProcesses().ToList().Any(IsProcessToBeStopped) && StopOnErrors;
		}

		private Task StopProcessAsync(System.Diagnostics.Process process)
		{
			using var cancellationTokenSource = new CancellationTokenSource();
			cancellationTokenSource.CancelAfter(ProcessTimeout);
			// The process is killed first. The wait then gets a token that cancels after
			// ProcessTimeout.
			process.Kill();
			return process.WaitForExitAsync(cancellationTokenSource.Token);
		}

		private bool IsProcessToBeStopped(System.Diagnostics.Process process)
		{
			try
			{
				// Reading MainModule can throw for processes this installer cannot inspect, which
				// the catches below handle.
				if (process.MainModule == null)
				{
					return false;
				}
			}
			catch (Win32Exception exception)
			{
				// The known codes count as non-matches silently. Any other Win32 error is logged
				// and also counts as a non-match.
				if (exception.NativeErrorCode == Win32ExceptionUnableToEnumerateProcessModulesErrorCode ||
				    exception.NativeErrorCode == Win32ExceptionAccessIsDeniedErrorCode)
				{
					return false;
				}

				Logger.Warning($"Cannot check if process is stopped. Reason: {exception.Message}.");
				return false;
			}
			catch (InvalidOperationException exception)
			{
				// Any other InvalidOperationException falls through to the comparison below.
				// There, reading MainModule again can throw out of the scan into the caller's
				// catch.
				if (exception.HResult == InvalidOperationExceptionProcessHasExitedHResult)
				{
					return false;
				}
			}

			// The comparison is a case-insensitive match on the full path. "C:\Tools\App.exe"
			// matches "c:\tools\app.EXE", but a relative FilePath cannot equal the full module
			// path.
			return (process.MainModule.FileName ?? string.Empty).Equals(FilePath, StringComparison.OrdinalIgnoreCase);
		}

		private bool NoNeedToStopProcess()
		{
			// Only the file's presence on disk is checked, not whether any process is running from
			// it.
			return !File.Exists(FilePath);
		}
	}
}
