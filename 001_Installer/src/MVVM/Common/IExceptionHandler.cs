/*
 * Receives the exceptions that FireAndForgetSafeAsync catches from tasks nobody awaits.
 */
using System;

namespace Installer.MVVM.Common
{
    public interface IExceptionHandler
    {
		public void HandleException(Exception ex);
	}
}
