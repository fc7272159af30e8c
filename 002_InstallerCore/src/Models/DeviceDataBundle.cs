/*
 * Groups a device with the INF file it currently uses and, when one was found, the installer's
 * matching INF. Only the device is checked for null at construction.
 */
using System;

using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.InfReader.InfFiles;

namespace Installer.Core.Models
{
    public class DeviceDataBundle {
        public DeviceDataBundle(IInfFile infUsedByDevice, IDevice device, IInfFile? matchingInstallerInf) {
            InfUsedByDevice = infUsedByDevice;
            Device = device ?? throw new ArgumentNullException(nameof(device));
            MatchingInstallerInf = matchingInstallerInf;
        }
    
        public IInfFile InfUsedByDevice { get; }
        
        public IDevice Device { get; }

        public IInfFile? MatchingInstallerInf { get; }
    }
}
