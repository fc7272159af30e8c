/*
 * Answers three yes/no questions about driver versions across a fixed set of devices, each pairing
 * the INF the device uses now with the installer's matching INF. Every property walks the same
 * collection on each access. Devices without an installed INF version are skipped, and a device
 * that has one but no installer INF version makes the property throw InvalidOperationException.
 * AnyInstallerDriverIsOlder and AllInstallerDriversAreOlder are never both true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Models;

namespace Installer.Core.Managers
{
    public class DeviceVersioningManager
    {
        /// <summary>
        /// Holds the caller's collection by reference, so changes the caller makes to it show up in
        /// later reads.
        /// </summary>
        private ICollection<DeviceDataBundle> _devicesData;

        public DeviceVersioningManager(ICollection<DeviceDataBundle> devicesData)
        {
            _devicesData = devicesData;
        }

        public bool AreLatestInstallerDrivers
        {
            get
            {
                foreach (var deviceData in _devicesData)
                {
                    var matchingInstalledInf = deviceData.InfUsedByDevice;
                    var installerInfDriver = deviceData.MatchingInstallerInf;

                    // Devices with no installed driver version are ignored, so they count neither
                    // for nor against any result.
                    if (matchingInstalledInf?.Version == null)
                        continue;

                    var installedInfVersion = matchingInstalledInf?.Version;
                    var installerInfVersion = installerInfDriver?.Version;

                    if (installerInfVersion == null)
                    {
                        throw new InvalidOperationException($"Cannot find proper driver for the device. Device name = \"{deviceData?.Device?.DisplayName ?? "Unknown device"}\".");
                    }

                    // The installer version must be strictly newer: installed 1.2 against
                    // installer 1.3 continues, while 1.3 against 1.3 returns false. If every
                    // device is skipped, the getter returns true.
                    if (installerInfVersion.CompareTo(installedInfVersion) <= 0)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public bool AnyInstallerDriverIsOlder
        {
            get
            {
                var versionsToCompare = new List<Tuple<Version, Version>>();

                foreach (var deviceData in _devicesData)
                {
                    var matchingInstalledInf = deviceData.InfUsedByDevice;
                    var installerInfDriver = deviceData.MatchingInstallerInf;

                    if (matchingInstalledInf?.Version == null)
                        continue;

                    var installedInfVersion = matchingInstalledInf?.Version;
                    var installerInfVersion = installerInfDriver?.Version;

                    if (installerInfVersion == null)
                    {
                        throw new InvalidOperationException($"Cannot find proper driver for the device. Device name = \"{deviceData?.Device?.DisplayName ?? "Unknown device"}\".");
                    }

                    versionsToCompare.Add(new Tuple<Version, Version>(installedInfVersion, installerInfVersion));
                }

                // True only when some but not all devices have an installed version above the
                // installer's. Pairs (2.0 installed, 1.0 installer) and (1.0, 1.5) give true,
                // while two such older pairs give false, which is the AllInstallerDriversAreOlder
                // case.
                if (versionsToCompare.Any(ver => ver.Item1.CompareTo(ver.Item2) > 0))
                {
                    return !versionsToCompare.All(ver => ver.Item1.CompareTo(ver.Item2) > 0);
                }

                return false;
            }
        }

        public bool AllInstallerDriversAreOlder
        {
            get
            {
                var versionsToCompare = new List<Tuple<Version, Version>>();

                foreach (var deviceData in _devicesData)
                {
                    var matchingInstalledInf = deviceData.InfUsedByDevice;
                    var installerInfDriver = deviceData.MatchingInstallerInf;

                    if (matchingInstalledInf?.Version == null)
                        continue;

                    var installedInfVersion = matchingInstalledInf?.Version;
                    var installerInfVersion = installerInfDriver?.Version;

                    if (installerInfVersion == null)
                    {
                        throw new InvalidOperationException($"Cannot find proper driver for the device. Device name = \"{deviceData?.Device?.DisplayName ?? "Unknown device"}\".");
                    }

                    versionsToCompare.Add(new Tuple<Version, Version>(installedInfVersion, installerInfVersion));
                }

                // All is true on an empty list, so when every device was skipped this returns
                // true.
                return versionsToCompare.All(ver => ver.Item1.CompareTo(ver.Item2) > 0);
            }
        }

    }
}
