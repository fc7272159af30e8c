/*
 * A stage that exposes asynchronous task factories to run before it is displayed, where each Func
 * starts its Task when called.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Installer.ViewModels.InstallerStages.Interfaces
{
	public interface IStageWithTasksBeforeDisplaying
	{
		IEnumerable<Func<Task>> BeforeDisplayingTasksAsync { get; }
	}
}
