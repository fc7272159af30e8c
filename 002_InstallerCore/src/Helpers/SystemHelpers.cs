/*
 * Reads two machine facts: the processor clock limit through a WMI query, and whether test signing
 * appears in the boot options stored in the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Microsoft.Win32;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Helpers
{
    public static class SystemHelpers
    {
        /// <summary>
        /// Returns the smallest non-zero MaxClockSpeed among all processors, so with processors at
        /// 3000 and 2800 it gives 2800. When no non-zero value is found, Min throws
        /// InvalidOperationException.
        /// </summary>
        public static uint GetProcessorMaxClock()
        {
            var results = new List<uint>();
            using var managementObjectSearcher = new ManagementObjectSearcher("select MaxClockSpeed from Win32_Processor");

            foreach (var o in managementObjectSearcher.Get())
                if (o is ManagementBaseObject mbo)
                {
                    var value = (uint)mbo["MaxClockSpeed"];
                    if (value != 0) results.Add(value);
                }

            return results.Where(s => s != 0).Min();
        }

        /// <summary>
        /// Returns true or false from the SystemStartOptions text, and null when the key or value
        /// is missing or reading fails.
        /// </summary>
        public static bool? IsTestSigningEnabled()
        {
            try
            {
                var systemStartOptions = Registry.LocalMachine
                    .OpenSubKey(@"SYSTEM\CurrentControlSet\Control")
                    ?.GetValue("SystemStartOptions")?.ToString();

                if (systemStartOptions != null)
                    return systemStartOptions.Contains("TESTSIGNING", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception exception)
            {
                Logger.Exception(exception,"Something went wrong while checking test signing.");
            }

            return null;
        }
    }
}
