namespace Installer.Core.Managers.DeviceOperation.OperationTypes
{
    /// <summary>
    /// Tells, that any operation support this interface defines - creates data BACKUP on the system which are considered to be reversible.
    /// </summary>
    internal interface IReversibleOperationWhichCreatesBackup : IReversibleOperationOnFailure
    {
        /// <summary>
        /// Removes - obviously - data, BACKUPs created by the operation.
        /// </summary>
        void RemoveBackups();
    }
}
