/*
 * Manages Windows services by running sc.exe, and taskkill.exe as a last resort, in hidden child
 * processes, judging each outcome by searching the redirected standard output for fixed phrases.
 * Existence and status checks use ServiceController instead, and a status query for an unknown
 * name throws. Stopping polls the status when sc reports STOP_PENDING. Deleting force-kills the
 * service process if the service is still listed after sc delete succeeds. Failures surface as
 * ServiceOperationException carrying the captured output.
 */
using Installer.Core.Models.Exceptions;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Installer.Core.Managers.DeviceOperation.Helpers
{
    public static class ServiceHelpers
    {
        private const string Success = "SUCCESS";
        /// <summary>
        /// Polling every 200 ms against a 10000 ms timeout allows about 50 status checks while a
        /// stop is pending.
        /// </summary>
        private const int WaitingIntervalInMiliSec = 200;
        private const int WaitingTimeoutInMiliSec = 10000;

        /// <summary>
        /// Compares names with case-sensitive ==. ServiceController.GetServices leaves out
        /// device-driver services, so a driver name gives false.
        /// </summary>
        public static bool ServiceExists(string serviceName)
        {
            return ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName) != null;
        }

        /// <summary>
        /// Creates an own-process service with demand start that ignores startup errors; sc expects
        /// each option as a separate "name=" token followed by its value. Success requires SUCCESS
        /// in the output, which is read until the process closes it.
        /// </summary>
        public static async Task CreateServiceAsync(string serviceName, string binPath)
        {
            Process process = Process.Start(GetCommandProcessInfo("sc.exe", "create", serviceName, "binpath=", binPath, "type=", "own", "error=", "ignore", "start=", "demand"));
            if (process == null)
            {
                throw new ServiceOperationException("Problem with creating the service. The process is NULL.");
            }
            var procOutput = await process.StandardOutput.ReadToEndAsync().ConfigureAwait(false);
            if (procOutput?.Contains(Success, StringComparison.OrdinalIgnoreCase) != true)
            {
                throw new ServiceOperationException($"Problem with creating the service. Output: {procOutput}.");
            }
        }

        /// <summary>
        /// Like IsServiceRunning, this throws ArgumentException through GetServiceStatus for a
        /// service that does not exist, instead of returning false.
        /// </summary>
        public static bool IsServiceStopped(string serviceName)
        {
            return GetServiceStatus(serviceName) == ServiceControllerStatus.Stopped;
        }

        public static bool IsServiceRunning(string serviceName)
        {
            return GetServiceStatus(serviceName) == ServiceControllerStatus.Running;
        }

        /// <summary>
        /// Success is accepted only when sc reports START_PENDING; any other output, including an
        /// error for an already running service, throws.
        /// </summary>
        public static async Task StartServiceAsync(string serviceName)
        {
            Process process = Process.Start(GetCommandProcessInfo("sc.exe", "start", serviceName));
            if (process == null)
            {
                throw new ServiceOperationException(" Problem with starting the service. The process is NULL.");
            }
            var procOutput = await process.StandardOutput.ReadToEndAsync().ConfigureAwait(false) ?? string.Empty;
            if (procOutput?.Contains("START_PENDING", StringComparison.OrdinalIgnoreCase) != true)
            {
                throw new ServiceOperationException($"Problem with starting the service. Output: {procOutput}.");
            }
        }

        public static async Task StopServiceAsync(string serviceName)
        {
            Process process = Process.Start(GetCommandProcessInfo("sc.exe", "stop", serviceName));
            if (process == null)
            {
                throw new ServiceOperationException("Problem with stopping the service. The process is NULL.");
            }
            var procOutput = await process.StandardOutput.ReadToEndAsync().ConfigureAwait(false);
            // Returns at once when sc reports success or already shows a stopped state.
            if (new string[] { Success, ": 1  STOPPED" }.Any(phrase => procOutput?.Contains(phrase, StringComparison.OrdinalIgnoreCase) ?? false))
            {
                return;
            }
            // A pending stop is waited out; a timeout, or any other output, falls through to the
            // exception.
            if (procOutput?.Contains("STOP_PENDING", StringComparison.OrdinalIgnoreCase) ?? false)
            {
                if (await WaitUntilAsync(() => IsServiceStopped(serviceName), WaitingIntervalInMiliSec, WaitingTimeoutInMiliSec).ConfigureAwait(false))
                {
                    return;
                }
            }
            throw new ServiceOperationException($"Problem with stopping the service. Output: {procOutput}.");
        }

        public static async Task DeleteServiceAsync(string serviceName)
        {
            Process process = Process.Start(GetCommandProcessInfo("sc.exe", "delete", serviceName));
            if (process == null)
            {
                throw new ServiceOperationException("Problem with starting the service. The process is NULL.");
            }
            var procOutput = await process.StandardOutput.ReadToEndAsync().ConfigureAwait(false);
            if (procOutput?.Contains(Success, StringComparison.OrdinalIgnoreCase) != true)
            {
                throw new ServiceOperationException($"Problem with starting the service. Output: {procOutput}.");
            }
            // If the service is still listed after sc delete reports success, its process is found
            // and killed.
            if (ServiceExists(serviceName))
            {
                await KillServiceAsync(serviceName).ConfigureAwait(false);
            }
        }

        private static ServiceControllerStatus GetServiceStatus(string serviceName)
        {
            if (!ServiceExists(serviceName))
            {
                throw new ArgumentException($"The '{serviceName}' service doesn't exist.");
            }
            ServiceController serviceController = new ServiceController(serviceName);
            return serviceController.Status;
        }

        /// <summary>
        /// Runs sc queryex to read the service's process id, then terminates that process with
        /// taskkill; each step throws ServiceOperationException when its expected text is missing.
        /// </summary>
        private static async Task KillServiceAsync(string serviceName)
        {
            ProcessStartInfo processStartInfo = GetCommandProcessInfo("sc.exe", "queryex", serviceName);
            Process process = Process.Start(processStartInfo);
            if (process == null)
            {
                throw new ServiceOperationException("Problem with killing the service. The process is NULL.");
            }
            await process.WaitForExitAsync().ConfigureAwait(false);
            var procOutput = await process.StandardOutput.ReadToEndAsync().ConfigureAwait(false);
            if (procOutput?.Contains("PID", StringComparison.OrdinalIgnoreCase) != true)
            {
                throw new ServiceOperationException($"Cannot force the {serviceName} to be closed.");
            }
            procOutput ??= string.Empty;
            // For example, a line PID : 4321 yields 4321.
            Match match = Regex.Match(procOutput, @"PID +\: +(?<Pid>\d+)");
            if (!match.Success)
            {
                throw new ServiceOperationException($"Problem with extracting PID for the '{serviceName}' service.");
            }
            int pid = int.Parse(match.Groups["Pid"].Value, CultureInfo.InvariantCulture);
            // /f forces termination; success is judged by the phrase "has been terminated" in
            // taskkill's output.
            processStartInfo = GetCommandProcessInfo("taskkill.exe", "/PId", pid.ToString(CultureInfo.InvariantCulture), "/f");
            process = Process.Start(processStartInfo);
            if (process == null)
            {
                throw new ServiceOperationException("Problem with killing the service. The process is NULL.");
            }
            await process.WaitForExitAsync().ConfigureAwait(false);
            var killSvcProcOutput = await process.StandardOutput.ReadToEndAsync().ConfigureAwait(false);
            if (killSvcProcOutput?.Contains("has been terminated", StringComparison.OrdinalIgnoreCase) != true)
            {
                throw new ServiceOperationException($"Cannot force the '{serviceName} 'to be closed.");
            }
        }

        /// <summary>
        /// Arguments go through ArgumentList one by one, so .NET handles the quoting of paths with
        /// spaces; null arguments become empty strings.
        /// </summary>
        private static ProcessStartInfo GetCommandProcessInfo(string fileName, params string[] arguments)
        {
            var processStartInfo = new ProcessStartInfo
            {
                FileName = fileName,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            foreach (string argument in arguments)
            {
                processStartInfo.ArgumentList.Add(argument ?? string.Empty);
            }
            return processStartInfo;
        }

        /// <summary>
        /// Checks the condition immediately and then after each delay of frequency milliseconds.
        /// The default timeout of -1 makes Task.Delay never finish, so the wait is unlimited.
        /// </summary>
        private static async Task<bool> WaitUntilAsync(Func<bool> condition, int frequency = 25, int timeout = -1)
        {
            var waitTask = Task.Run(async () =>
            {
                while (!condition())
                {
                    await Task.Delay(frequency).ConfigureAwait(false);
                }
            });
            // WhenAny returns whichever task finished first; the result is true only when that is
            // the polling task, so 200/10000 gives up after roughly 10 seconds.
            return waitTask == await Task.WhenAny(waitTask, Task.Delay(timeout)).ConfigureAwait(false);
        }
    }
}
