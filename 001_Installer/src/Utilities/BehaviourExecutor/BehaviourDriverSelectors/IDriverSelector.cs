/*
 * Gives the driver bundles to install as a ConcurrentBag and those to uninstall wrapped in an
 * AsyncLazy.
 */
using System.Collections.Concurrent;
using Installer.Core.Models;

namespace Installer.Utilities.BehaviourExecutor.BehaviourDriverSelectors
{
	public interface IDriverSelector
	{
		AsyncLazy<ConcurrentBag<DriverDataBundle>> DriversToUninstall { get; }
		ConcurrentBag<DriverDataBundle> DriversToInstall { get; }
	}
}
