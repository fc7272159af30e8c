/*
 * Supplies shared steps for installer behaviours, while a derived class provides the operation
 * sequences, a driver selector and three log texts. The preparation step announces the start. The
 * collection step fills the install and uninstall lists from the selector in parallel. The report
 * step logs both lists and fails when nothing is to be installed, so collection must run before
 * reporting. These steps share the cancellation token and both driver lists as instance state,
 * turn ordinary exceptions into a FatalFailure result, and the last two let cancellation escape to
 * the caller.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Models.StatusInformer;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Utilities.BehaviourExecutor.BehaviourDriverSelectors;

namespace Installer.Utilities.BehaviourExecutor.BehaviourExecutor
{
    public abstract class BehaviourBase : IBehaviourExecutor
    {
        /// <summary>
        /// Shared by the steps below; as a default struct it never cancels, so cancellation only
        /// takes effect once a real token is assigned.
        /// </summary>
        protected CancellationToken CancellationToken;

        /// <summary>
        /// Start empty and are replaced with new lists by CollectDataAboutDriversAsync, so reading
        /// them before that step sees no drivers.
        /// </summary>
        protected ICollection<DriverDataBundle> DriversToInstall = new List<DriverDataBundle>();
        protected ICollection<DriverDataBundle> DriversToUninstall = new List<DriverDataBundle>();

        /// <summary>
        /// Nothing in this class adds to this collection; it is only exposed here.
        /// </summary>
        public ICollection<IOperationResult> OperationResults { get; } = new List<IOperationResult>();

        /// <summary>
        /// Each entry is a factory, so no work starts until the delegate is invoked and its task
        /// awaited.
        /// </summary>
        public abstract IEnumerable<Func<Task<IOperationResult>>> PreActions { get; }
        public abstract IEnumerable<Func<Task<IOperationResult>>> CleanUpOperations { get; }
        public abstract IEnumerable<Func<Task<IOperationResult>>> MainOperations { get; }
        public abstract IEnumerable<Func<Task<IOperationResult>>> PostActionsAlwaysExecuted { get; }
        public abstract IEnumerable<Func<Task<IOperationResult>>> PostActionsOnSuccess { get; }
        /// <summary>
        /// Unlike the other sequences these return a plain Task, so failure actions produce no
        /// result of their own.
        /// </summary>
        public abstract IEnumerable<Func<Task>> PostActionsOnFailure { get; }

        protected abstract IDriverSelector BehaviorDriverSelector { get; }

        protected abstract string StartLogMessage { get; }
        protected abstract string FailLogMessage { get; }
        protected abstract string SuccessLogMessage { get; }

        /// <summary>
        /// Maps the result kind to a log level and text, and each case also writes to the
        /// installation detail log. A null argument throws ArgumentNullException, and a value
        /// outside the three handled kinds throws InvalidEnumArgumentException.
        /// </summary>
        protected void LogInstallationResultMessage(IOperationResult installationResult)
        {
            if (installationResult == null)
            {
                throw new ArgumentNullException(nameof(installationResult));
            }

            switch (installationResult.OperationResult)
            {
                case OperationResult.Success:
                    Logger.Message(SuccessLogMessage);
                    Logger.LogInstallationDetail(SuccessLogMessage);
                    break;
                case OperationResult.FatalFailure:
                    Logger.Error(FailLogMessage);
                    Logger.LogInstallationDetail(FailLogMessage);
                    break;
                case OperationResult.FailureButContinue:
                    Logger.Warning(SuccessLogMessage);
                    Logger.LogInstallationDetail(SuccessLogMessage);
                    break;

                default:
                    throw new InvalidEnumArgumentException("The specified OperationResult is unimplemented.");
            }
        }

        /// <summary>
        /// Runs on the thread pool; if the token is already canceled, Task.Run never starts the
        /// work and the returned task ends canceled rather than with a result.
        /// </summary>
        protected Task<IOperationResult> ExecutePreActionsAsync()
        {
            IOperationResult Exec()
            {
                try
                {
                    // Observers hear about the preparing phase before the start message is logged.
                    Core.Utilities.SingletonBase<InstallationStatusInformer>.Instance.NotifyObservers(InstallationStatus.PreparingDriverResources);

                    Logger.LogInstallationDetail(StartLogMessage);
                    Logger.Message(StartLogMessage);

                    return ResultHelpers.GeneralSuccessfulResult;
                }
                catch (Exception exception)
                {
                    Logger.Exception(exception);
                }

                return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure);
            }

            return Task.Run((Func<IOperationResult>)Exec, CancellationToken);
        }

        /// <summary>
        /// Install selection reads a ready bag and uninstall selection awaits the selector, and
        /// both run concurrently, so the slower one sets the total wait.
        /// </summary>
        protected async Task<IOperationResult> CollectDataAboutDriversAsync()
        {
            try
            {
                CancellationToken.ThrowIfCancellationRequested();

                Core.Utilities.SingletonBase<InstallationStatusInformer>.Instance.NotifyObservers(InstallationStatus.CollectingInfoAboutDrivers);

                Task selectDriversToInstallTask = Task.Run(() =>
                {
                    CancellationToken.ThrowIfCancellationRequested();

                    ConcurrentBag<DriverDataBundle> driversToInstall = BehaviorDriverSelector.DriversToInstall;
                    // Copied to a list so the later Count and Select calls work on a snapshot
                    // instead of the bag.
                    DriversToInstall = driversToInstall.ToList();
                }, CancellationToken);

                Task selectDriversToUninstallTask = Task.Run(async () =>
                {
                    CancellationToken.ThrowIfCancellationRequested();

                    ConcurrentBag<DriverDataBundle> driversToUninstall = await BehaviorDriverSelector.DriversToUninstall;
                    DriversToUninstall = driversToUninstall.ToList();
                }, CancellationToken);

                // If either task faults, the awaited exception reaches the general catch and
                // becomes FatalFailure; a canceled task surfaces as OperationCanceledException and
                // is rethrown after the warning.
                await Task.WhenAll(selectDriversToInstallTask, selectDriversToUninstallTask).ConfigureAwait(false);

                // Checked again so a cancellation during selection is raised even when both tasks
                // finished.
                CancellationToken.ThrowIfCancellationRequested();

                return ResultHelpers.GeneralSuccessfulResult;
            }
            catch (OperationCanceledException)
            {
                Logger.Warning("Operation has been canceled while collecting data about main operation drivers.");
                throw;
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }

            return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure);
        }

        /// <summary>
        /// Virtual so a behaviour can change the report or the empty-list rule.
        /// </summary>
        protected virtual Task<IOperationResult> ReportInfoAboutDriversAsync()
        {
            IOperationResult Exec()
            {
                try
                {
                    CancellationToken.ThrowIfCancellationRequested();

                    var driversToInstallInfFIles = DriversToInstall.Select(i => i.InfFile).ToList();
                    var driversToUninstallInfFiles = DriversToUninstall.Select(i => i.InfFile).ToList();

                    LoggingHelpers.LogInfFilesAfterFinalSelection(driversToInstallInfFIles, driversToUninstallInfFiles);

                    // An empty uninstall list is allowed but an empty install list fails the step,
                    // e.g. zero drivers to install and three to uninstall still yields
                    // FatalFailure.
                    if (DriversToInstall.Count == 0)
                    {
                        Logger.Error("There is not driver to install. Aborting operation.");
                        return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure);
                    }

                    return ResultHelpers.GeneralSuccessfulResult;
                }
                catch (OperationCanceledException)
                {
                    Logger.Warning("Operation has been canceled while reporting info about drivers.");
                    throw;
                }
                catch (Exception exception)
                {
                    Logger.Exception(exception);
                }

                return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure);
            }

            return Task.Run((Func<IOperationResult>)Exec, CancellationToken);
        }
    }
}
