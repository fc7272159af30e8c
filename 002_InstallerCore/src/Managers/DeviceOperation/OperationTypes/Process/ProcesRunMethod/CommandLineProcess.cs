/*
 * Builds start information that runs a command through cmd.exe /C with no window, capturing its
 * standard output and error. For filePath "setup.bat" and arguments "-q", the Arguments become "/C
 * setup.bat -q". Verification checks only that the information is non-null, not that the file
 * exists.
 */
using System;
using System.Diagnostics;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Process.ProcesRunMethod
{
	public class CommandLineProcess : IProcessRunMethod
	{
		public ProcessStartInfo GetProcessStartInfo(string filePath, string arguments)
		{
			return new ProcessStartInfo
			{
				FileName = "cmd.exe",
				Arguments = "/C " + filePath + " " + arguments,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
				CreateNoWindow = true
			};
		}

		public void VerifyProcessInfoBeforeRunning(ProcessStartInfo processInfo)
		{
			if (processInfo == null)
			{
				throw new ArgumentNullException(nameof(processInfo));
			}
		}
	}
}
