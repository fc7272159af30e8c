/*
 * Settings for one run: the operation type, the definition that supplies the ordered operations,
 * per-driver data bundles, and whether each operation and each reversal is verified after it runs.
 */
using Installer.Core.Managers.DeviceOperation.OperationDefinitions;
using System.Collections.Generic;
using Installer.Core.Models;
using Installer.Core.Models.Enums;

namespace Installer.Core.Managers.DeviceOperation.Executor
{
    public class InstallerExecutionInfo
    {
        public DriverOperationType DriverOperationType { get; set; }

        public IOperationsDefinition OperationsDefinition { get; set; }

        public ICollection<DriverDataBundle> DriverOperationData { get; set; } = new List<DriverDataBundle>();

        public bool VerifyOperationsAfterExecution { get; set; }

        public InstallerExecutionInfo()
        { }
    }
}
