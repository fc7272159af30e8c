namespace Installer.Core.Models.Enums
{
    /// <summary>
    /// Types which the inf installer sections can contain.
    /// </summary>
    public enum DDInstallSectionType
    {
        /// <summary>
        /// Main operations done - Copy Inf, Device Needs.
        /// </summary>
        Main,

        /// <summary>
        /// Components installation sections - e.g. INSTALLERS, ExtraInstallerPC_User.
        /// </summary>
        Components,

        /// <summary>
        /// Event logs.
        /// </summary>
        Events,

        /// <summary>
        /// HW section is not supported .
        /// </summary>
        HW,

        /// <summary>
        /// Interfaces - not implemented yet.
        /// </summary>
        Interfaces,

        /// <summary>
        /// This section defines various services to install and configure.
        /// </summary>
        Services,

        /// <summary>
        /// This section defines rules by which the installer apply SHIM.
        /// </summary>
        Software,

        /// <summary>
        /// Drivers not currently implement this section.
        /// </summary>
        WMI,

        /// <summary>
        /// Unknown type - could not be matched to any known section type.
        /// </summary>
        Unknown,
    }
}
