namespace Installer.Core.Models.Enums
{
    /// <summary>
    /// Device corruption (status) informations enums.
    /// </summary>
    public enum DeviceCorruptionType
    {
        /// <summary>
        /// Registry key related corruption might occurr.
        /// </summary>
        RegistryKeyCorruption,

        /// <summary>
        /// Implies that files are broken / corruped and the device needs essential 'check' and reinstallation.
        /// </summary>
        FilesCorruption,

        /// <summary>
        /// Reboot required should break any operation of the process and let the user to reboot the system for the corruption to be eliminated.
        /// </summary>
        RebootRequired,

        /// <summary>
        /// Otherwise - absolutely safe state - no corruption.
        /// </summary>
        NoCorruption,
    }
}
