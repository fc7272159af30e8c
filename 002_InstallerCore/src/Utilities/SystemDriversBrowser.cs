using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Installer.Core.Utilities
{
    /// <summary>
    /// Allows comparing list of the system drivers names to list of the specified driver names.
    /// The result is a boolean value that indicates whether the driver name list contains at least one of
    /// the specified driver names.
    /// </summary>
    public static class SystemDriversBrowser
    {
        /// <summary>
        /// Determines by list of the system drivers whether the passed driver names are installed in the system.
        /// </summary>
        /// <param name="allowedDriverNames">Driver names to search for.</param>
        /// <returns>
        /// True if at least one of the system drivers name contains one of the passed driver names.
        /// Otherwise - false.
        /// </returns>
        public static bool IsDriverInstalled(params string[] allowedDriverNames)
        {
            if (allowedDriverNames is null)
                throw new ArgumentNullException(nameof(allowedDriverNames));

            var namesOfSystemDrivers = GetAllSystemDriverNames();

            foreach (var phrase in allowedDriverNames)
                if (namesOfSystemDrivers.Any(driver => driver.Contains(phrase, StringComparison.Ordinal)))
                    return true;
            return false;
        }

        private static IList<string> GetAllSystemDriverNames()
        {
            var driverNames = new List<string>();

            foreach (var driver in GetAllSystemDrivers())
            {
                // Throws if a driver has no Description value; empty descriptions are left out.
                var description = driver["Description"].ToString();

                if (!string.IsNullOrEmpty(description))
                    driverNames.Add(description);
            }

            return driverNames;
        }

        private static List<ManagementObject> GetAllSystemDrivers()
        {
            using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SystemDriver");

            // All Win32_SystemDriver rows are loaded into memory before the searcher is disposed.
            return searcher.Get().OfType<ManagementObject>().ToList();
        }
    }
}
