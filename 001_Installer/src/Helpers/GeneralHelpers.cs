/*
 * Static helpers that open a web link in the default browser and schedule the installer to
 * relaunch with auto-install arguments through the machine-wide RunOnce registry key. Both log
 * failures through Logger instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Installer.Core.Helpers;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using Microsoft.Win32;

namespace Installer.Helpers
{
	public static class GeneralHelpers
	{
		public static void OpenLinkInBrowser(object obj)
		{
			var urlAsString = obj as string ?? string.Empty;
			// Only absolute http or https URIs pass, so relative paths, file URIs and non-string
			// arguments end the method without doing anything.
			bool urlIsValid = Uri.TryCreate(urlAsString, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

			if (string.IsNullOrEmpty(urlAsString) || !urlIsValid)
			{
				return;
			}

			try
			{
				using var process = new Process();
				// Shell execution lets Windows pass the URL to the default browser rather than
				// treat it as a program to run.
				process.StartInfo.UseShellExecute = true;
				process.StartInfo.FileName = urlAsString;
				process.Start();
			}
			catch (Exception ex)
			{
				Logger.Exception(ex);
			}
		}

		public static Task<bool> ConfigureRunOnceTaskForAutoInstallAsync(DeviceOperationType deviceOperationType, string autoInstallStage, params string[] additionalParams)
		{
			// The body runs on the thread pool, and any exception inside it, including the one for
			// an empty stage, is logged and gives false.
			return Task.Run(() =>
			{  
				try
				{
					if (string.IsNullOrEmpty(autoInstallStage))
					{
						throw new ArgumentException("The specified installation stage is NULL or empty.");
					}

					string executableLocation = Core.Helpers.GeneralHelpers.GetInstallerExeLocation(true);
					// The extra parameters are joined with no separator, so "/a" and "/b" become
					// "/a/b" and callers must supply their own spaces.
					string command = string.Format("\"{0}\" /autoinstall=\"{1}={2}\" /overwrite {3}", executableLocation, deviceOperationType, autoInstallStage, string.Join(string.Empty, additionalParams));

					using RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce", true);
					key?.SetValue("AutoGfxInstaller", command);

					return true;
				}
				catch (Exception ex)
				{
					Logger.Exception(ex, "Something went wrong while configuring RunOnce task.");
				}

				return false;
			});
		}
	}
}
