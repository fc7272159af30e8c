/*
 * A stage that exposes asynchronous task factories to run after it is displayed, where each Func
 * starts its Task when called.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Installer.ViewModels.InstallerStages.Interfaces
{
	public interface IStageWithTasksAfterDisplaying
	{
		IEnumerable<Func<Task>> AfterDisplayingTasksAsync { get; }
	}
}
