/*
 * Pairs a device with one INF file and throws ArgumentNullException if either is null, so both
 * properties can be read without null checks.
 */
using System;

using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.InfReader.InfFiles;

namespace Installer.Core.Models {
    public class DriverDataBundle {
        public DriverDataBundle(IDevice device, IInfFile infFile) {
            Device = device ?? throw new ArgumentNullException(nameof(device));
            InfFile = infFile ?? throw new ArgumentNullException(nameof(infFile));
        }

        public IDevice Device { get; }

        public IInfFile InfFile { get; }
    }
}
