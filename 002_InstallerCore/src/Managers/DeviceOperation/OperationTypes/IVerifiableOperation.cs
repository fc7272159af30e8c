namespace Installer.Core.Managers.DeviceOperation.OperationTypes
{
    /// <summary>
    /// Tells, that any operation support this interface defines - is can and wants to verify its execution and behaviour afterwards.
    /// </summary>
    internal interface IVerifiableOperation
    {
        /// <summary>
        /// Checks whether the operation execution and behaviour was successful and if not - either continues, or exits the installation process (without investigating further) based
        /// on the internal logic and operation setup.
        /// </summary>
        void VerifyOperationResults();
    }
}
