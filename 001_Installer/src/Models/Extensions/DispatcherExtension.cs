/*
 * Runs an action on the dispatcher's thread, directly when the caller is already on it and queued
 * otherwise.
 */
using System;
using System.Windows.Threading;

namespace Installer.Models.Extensions
{
	public static class DispatcherExtension
	{
		public static void InvokeIfRequired(this Dispatcher dispatcher, Action action)
		{
			if (dispatcher == null)
			{
				return;
			}

			if (!dispatcher.CheckAccess())
			{
				// BeginInvoke returns at once, so callers on other threads don't wait, and
				// ContextIdle queues the action behind higher-priority work such as input and
				// rendering.
				dispatcher.BeginInvoke(action, DispatcherPriority.ContextIdle);
				return;
			}

			action?.Invoke();
		}
	}
}
