/*
 * Describes an operation as groups of asynchronous step factories: pre-actions, clean-up, main
 * operations, and post-actions for always, success and failure. The collected results are exposed
 * as well.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;

namespace Installer.Utilities.BehaviourExecutor.BehaviourExecutor
{
	public interface IBehaviourExecutor
	{
		ICollection<IOperationResult> OperationResults { get; }
		IEnumerable<Func<Task<IOperationResult>>> PreActions { get; }
		IEnumerable<Func<Task<IOperationResult>>> CleanUpOperations { get; }
		IEnumerable<Func<Task<IOperationResult>>> MainOperations { get; }
		IEnumerable<Func<Task<IOperationResult>>> PostActionsAlwaysExecuted { get; }
		IEnumerable<Func<Task<IOperationResult>>> PostActionsOnSuccess { get; }
		/// <summary>
		/// Failure post-actions return a plain Task, so they add no IOperationResult.
		/// </summary>
		IEnumerable<Func<Task>> PostActionsOnFailure { get; }
	}
}
