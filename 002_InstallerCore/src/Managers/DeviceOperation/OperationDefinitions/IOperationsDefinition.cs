using Installer.Core.Managers.DeviceOperation.OperationTypes;
using Installer.Core.Models.Enums;

using System.Collections.Generic;

namespace Installer.Core.Managers.DeviceOperation.OperationDefinitions
{
    /// <summary>
    /// An workflow which is considered to be necessary to perform specific driver or extras component operation.
    /// </summary>
    public interface IOperationsDefinition
    {
        /// <summary>
        /// Operation, which will be performed on driver - no matter if driver, or extras component.
        /// </summary>
        DriverOperationType DriverOperationType
        {
            get;
        }

        /// <summary>
        /// Operations which are considered to be necessary to perform, ordered in way they should be performed.
        /// </summary>
        IEnumerable<DriverOperation> OrderedOperations
        {
            // Enumeration order is the execution order, so reordering the sequence changes the
            // workflow performed.
            get;
        }
    }
}
