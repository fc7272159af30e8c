/*
 * Base for driver operations that act on a collection of driver data bundles: the constructor
 * rejects a null collection or group, keeps the bundles for subclasses and stores the group in the
 * inherited RelatedGroup.
 */
using System;
using System.Collections.Generic;
using Installer.Core.Managers.DeviceOperation.OperationGroups;
using Installer.Core.Models;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Driver
{
    public abstract class InfOperation : DriverOperation
    {
        protected InfOperation(ICollection<DriverDataBundle> infOperationFiles,
            OperationsGroup operationsGroup)
        {
            InfOperationFiles = infOperationFiles
                                ?? throw new ArgumentNullException(nameof(infOperationFiles));

            RelatedGroup = operationsGroup ?? throw new ArgumentNullException(nameof(operationsGroup));
        }

        protected ICollection<DriverDataBundle> InfOperationFiles { get; }
    }
}
