/*
 * Holds two task helpers. One awaits a task that its caller does not await, and sends any failure
 * to Logger and an optional handler. The other races a task against a delay and throws when the
 * delay wins.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.Utilities.Logging;
using Installer.MVVM.Common;

namespace Installer.Models.Extensions
{
	public static class TaskExtension
	{
		public static async void FireAndForgetSafeAsync(this Task task, IExceptionHandler handler = null)
		{
			try
			{
				if (task == null)
				{
					throw new ArgumentNullException(nameof(task));
				}

				// ConfigureAwait(true) resumes on the captured context, so the handler runs on the
				// UI thread if the call started there.
				await task.ConfigureAwait(true);
			}
			catch (Exception ex)
			{
				Logger.Exception(ex, "Something went wrong while fireing task asynchronous.");
				handler?.HandleException(ex);
			}
		}

		public static async Task<TResult> TimeoutAfterAsync<TResult>(this Task<TResult> task, TimeSpan timeout)
		{
			if (task == null)
			{
				throw new ArgumentNullException(nameof(task));
			}

			using var timeoutCancellationTokenSource = new CancellationTokenSource();

			// With a 5-second timeout, a task that finishes at 2 seconds cancels the delay to
			// release its timer, and one that needs 7 seconds gets a TimeoutException at 5 seconds
			// while it keeps running.
			if (await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token)).ConfigureAwait(true) == task)
			{
				timeoutCancellationTokenSource.Cancel();
				// Awaiting the finished task returns its result or rethrows its exception.
				return await task.ConfigureAwait(false);
			}

			throw new TimeoutException();
		}
	}
}
