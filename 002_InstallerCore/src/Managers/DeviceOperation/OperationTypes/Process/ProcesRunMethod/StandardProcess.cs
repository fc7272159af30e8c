/*
 * Builds start information that launches the file directly, capturing only standard error. Before
 * launch, verification requires non-null information and an existing file at FileName, otherwise
 * it throws FileNotFoundException.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Process.ProcesRunMethod
{
	public class StandardProcess : IProcessRunMethod
	{
		public ProcessStartInfo GetProcessStartInfo(string filePath, string arguments)
		{
			return new ProcessStartInfo
			{
				FileName = filePath,
				Arguments = arguments,
				RedirectStandardError = true
			};
		}

		public void VerifyProcessInfoBeforeRunning(ProcessStartInfo processInfo)
		{
			if (processInfo == null)
			{
				throw new ArgumentNullException(nameof(processInfo));
			}

			if (!File.Exists(processInfo.FileName))
			{
				throw new FileNotFoundException($"The '{processInfo.FileName}' file doesn't exist.");
			}
		}
	}
}
