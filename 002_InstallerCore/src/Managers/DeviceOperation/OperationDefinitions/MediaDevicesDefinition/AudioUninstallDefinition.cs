/*
 * Builds the operation list for uninstalling Intel audio drivers, following the same pattern as
 * the install definition. CreateInstance rejects the input if any bundle lacks a MediaInfFile,
 * constructs the object, and calls Initialize, which runs Setup. Setup registers a single
 * UninstallInfOperation over the Intel audio bundles, linked to a shared Audio group.
 * OrderedOperations sorts by UninstallationExecutionOrder rather than ExecutionOrder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Managers.DeviceOperation.OperationGroups;
using Installer.Core.Managers.DeviceOperation.OperationTypes;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver;
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;

namespace Installer.Core.Managers.DeviceOperation.OperationDefinitions.MediaDevicesDefinition
{
    public class AudioUninstallDefinition : IOperationsDefinition
    {
        private readonly ICollection<DriverDataBundle> _driverData;
        /// <summary>
        /// Unordered bag; the sequence callers see comes only from the sort in OrderedOperations.
        /// </summary>
        private readonly ConcurrentBag<DriverOperation> _operations = new();
        private readonly Audio _audio = new();

        private AudioUninstallDefinition(ICollection<DriverDataBundle> driverData)
        {
            _driverData = driverData ?? throw new ArgumentNullException(nameof(driverData));
        }

        public static AudioUninstallDefinition CreateInstance(ICollection<DriverDataBundle> driverData)
        {
            // Every bundle must be media, not only the audio ones; a single video INF in the list
            // throws here.
            if (driverData.Any(d => d.InfFile is not MediaInfFile))
                throw new InvalidOperationException(
                    "Some of drivers are not type of \"MediaInfFile\". Definition = \"AudioUninstallDefinition\".");
            var definition = new AudioUninstallDefinition(driverData);
            return definition.Initialize();
        }

        private AudioUninstallDefinition Initialize()
        {
            Setup();
            return this;
        }

        public DriverOperationType DriverOperationType => DriverOperationType.Uninstallation;
        /// <summary>
        /// Sorting uses the uninstall order field, so the ExecutionOrder value on these operations
        /// has no effect here.
        /// </summary>
        public IEnumerable<DriverOperation> OrderedOperations => _operations
            .OrderBy(operation => operation.UninstallationExecutionOrder);
        private IEnumerable<DriverDataBundle> AudioDriverDataBundles =>
            _driverData.Where(d => d.InfFile is MediaInfFile {IsIntelAudioDriver: true});

        private void Setup()
        {
            // The order of 1 sets this operation's place in the sort; with only one operation in
            // the bag, the sort does not change anything.
            _operations.Add(new UninstallInfOperation(AudioDriverDataBundles.ToList(), _audio)
                {UninstallationExecutionOrder = 1});
        }
    }
}
