using System;
using System.Diagnostics;

namespace Installer.Core.Extensions
{
    public static class ProcessExtensions
    {
        /// <summary>
        /// Has to be called after the process ended up.
        /// Checks whether the process ended up with positive exit code - that’s why the process has to be already completed.
        /// </summary>
        /// <param name="process">The process hich is extended by this static extensions method.</param>
        /// <returns>Returns whether the job completed successfully - based on exit code present.</returns>
        public static bool EndedUpSuccessfully(this Process process)
        {
            if (process == null)
            {
                throw new ArgumentNullException(nameof(process));
            }

            if (!process.HasExited)
            {
                throw new ArgumentException("Process return code check attempt, while the process has not ended up yet", nameof(process));
            }

            return process.ExitCode == 0;
        }

        public static Process Parent(this Process process)
        {
            // A null process yields null instead of throwing, unlike EndedUpSuccessfully.
            return process == null ? null : GetParentProcessByIndexedName(FindIndexedProcessName(process.Id));
        }

        private static string FindIndexedProcessName(int pid)
        {
            string processName = Process.GetProcessById(pid).ProcessName;
            Process[] processesByName = Process.GetProcessesByName(processName);
            string processIndexdName = string.Empty;

            for (int index = 0; index < processesByName.Length; index++)
            {
                // Counter instances for same-named processes are name, name#1, name#2, so the
                // third setup process is setup#2.
                processIndexdName = index == 0 ? processName : processName + "#" + index;
                using var processIdCounter = new PerformanceCounter("Process", "ID Process", processIndexdName);
                // NextValue returns a float; the cast gives the process ID to compare.
                if ((int)processIdCounter.NextValue() == pid)
                {
                    return processIndexdName;
                }
            }

            // With no match, this is the last name tried.
            return processIndexdName;
        }

        private static Process GetParentProcessByIndexedName(string indexedProcessName)
        {
            using var parentIdCounter = new PerformanceCounter("Process", "Creating Process ID", indexedProcessName);
            // GetProcessById throws when no process with the parent ID is running.
            return Process.GetProcessById((int)parentIdCounter.NextValue());
        }
    }
}
