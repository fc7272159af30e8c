using System.Collections.Generic;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes
{
    /// <summary>
    /// The applicated operational class reversal operations have chance to be triggered (to some extent) when driver uninstallation operation was triggered.
    /// </summary>
    internal interface IReversibleOperationOnUninstall
    {
        /// <summary>
        /// Tells, whether the current operation is possible to be executed in reverse (on uninstallation).
        /// </summary>
        bool DisallowToRunAsReverse
        {
            // Going by its name, true forbids running this operation in reverse on uninstall,
            // whatever GetReverseOperations would return.
            get;
        }

        /// <summary>
        /// Provides list of operation ordered in correct sequence to be performed when this one has to be reversed on uninstallation.
        /// </summary>
        /// <returns>Returns ordered class instances listed to step back.</returns>
        IList<DriverOperation> GetReverseOperations();
    }
}
