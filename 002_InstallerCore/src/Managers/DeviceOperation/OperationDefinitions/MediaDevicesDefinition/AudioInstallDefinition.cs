/*
 * Builds the operation list for installing Intel audio drivers from a set of media INF bundles.
 * CreateInstance first checks that every bundle carries a MediaInfFile, then builds the object,
 * and Initialize runs Setup. Setup adds one InstallInfOperation with ExecutionOrder 0. That
 * operation covers only the bundles flagged as Intel audio drivers and is tied to the shared
 * AudioInstallation group.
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
    public class AudioInstallDefinition : IOperationsDefinition
    {
        private readonly ICollection<DriverDataBundle> _driverData;
        /// <summary>
        /// ConcurrentBag keeps no insertion order, so callers must read operations through
        /// OrderedOperations.
        /// </summary>
        private readonly ConcurrentBag<DriverOperation> _operations = new();
        /// <summary>
        /// One group instance is created per definition and handed to the install operation built
        /// in Setup.
        /// </summary>
        private readonly AudioInstallation _audioInstallationOnly = new();

        private AudioInstallDefinition(ICollection<DriverDataBundle> driverData)
        {
            _driverData = driverData ?? throw new ArgumentNullException(nameof(driverData));
        }

        public DriverOperationType DriverOperationType => DriverOperationType.Installation;
        public IEnumerable<DriverOperation> OrderedOperations => _operations.OrderBy(operation => operation.ExecutionOrder);

        public static AudioInstallDefinition CreateInstance(ICollection<DriverDataBundle> driverData)
        {
            // An empty collection passes this check because Any finds nothing, and the definition
            // then holds an operation with no bundles.
            if (driverData.Any(d => d.InfFile is not MediaInfFile))
                throw new InvalidOperationException(
                    "Some of drivers are not type of \"MediaInfFile\". Definition = \"AudioInstallDefinition\".");
            var definition = new AudioInstallDefinition(driverData);
            return definition.Initialize();
        }

        private AudioInstallDefinition Initialize()
        {
            Setup();
            return this;
        }

        /// <summary>
        /// Filtering runs again on each read, so media bundles not flagged as Intel audio are left
        /// out.
        /// </summary>
        private IEnumerable<DriverDataBundle> AudioDriverDataBundles =>
            _driverData.Where(d => d.InfFile is MediaInfFile {IsIntelAudioDriver: true});

        private void Setup()
        {
            // ToList takes a snapshot, so later changes to the input collection do not reach the
            // operation.
            _operations.Add(new InstallInfOperation(AudioDriverDataBundles.ToList(), _audioInstallationOnly)
                {ExecutionOrder = 0});
        }
    }
}
