using System.Collections.Generic;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes
{
    /// <summary>
    /// The applicated operational class reversal operations have chance to be triggered (to some extent).
    /// </summary>
    internal interface IReversibleOperationOnFailure
    {
        /// <summary>
        /// Provides list of operation ordered in correct sequence to be performed after some other operational class failure and this one has to be reversed.
        /// </summary>
        /// <returns>Returns ordered class instances listed to step back - when some type of failure happened.</returns>
        IList<DriverOperation> GetReverseOperations();
    }
}
