/*
 * Protection state, where off, on and unknown take the values 0, 1 and 2.
 */
namespace Installer.Utilities.AppStartupOperationManager.SecurityOperations
{
    public enum ProtectionStatus
    {
        PROTECTION_OFF,
        PROTECTION_ON,
        PROTECTION_UNKNOWN
    }
}
