using System;
using System.Collections.Generic;

namespace Installer.Core
{
    /// <summary>
    /// Holds the file names, extensions, sub-paths and templates shared by the core.
    /// </summary>
    public static class Constants
    {
        public static string InfFileExtension => ".inf";

        public static string ExeExtension => ".exe";

        public static string MsiExtension => ".msi";

        public static string ZipExtension => ".zip";

        /// <summary>
        /// The folder beside the executable that holds the driver packages.
        /// </summary>
        public static string DriverFolderSubPath => "Drivers";

        /// <summary>
        /// Marker file that switches the exit codes to the update-package code set.
        /// </summary>
        public static string MupFileName => "mup.xml";

        /// <summary>
        /// The driver store, relative to the root of the system drive.
        /// </summary>
        public static string DriverStorePathWithoutSystemDirectory => @"Windows\System32\DriverStore\FileRepository";

        /// <summary>
        /// Sub-folder of the user's temporary folder used by the installer.
        /// </summary>
        public static string TempFolderSubDirectory => "InstallerTemp";

        public static string InstallerExtrasResourcesSourceSubDirectory => "Extras";

        public static string InstallerExtrasResourcesTargetTempSubDirectory => "Extras";

        public static string IntelDriverAndSupportAssistantFileName => "DriverAndSupportAssistant.exe";

        public static string DataCollectionAndAnalyticsFileName => "DataCollectionAndAnalytics.msi";

        public static string IgccNextFileName => "IgccNext.msi";

        /// <summary>
        /// Device enumerator names passed to the device set query.
        /// </summary>
        public static string EnumeratorForPciDevices => "PCI";

        public static string EnumeratorForIntelAudioDevices => "INTELAUDIO";

        public static IReadOnlyCollection<string> IntelManufacturerPossibleNames { get; } = new[] { "Intel", "Intel Corporation" };

        /// <summary>
        /// HKLM path of a device's software (driver) key; {0} is the driver key.
        /// </summary>
        public static string HkrControlSubPathTemplate => @"SYSTEM\CurrentControlSet\Control\Class\{0}";

        /// <summary>
        /// HKLM path of a device's hardware key; {0} is the device instance path.
        /// </summary>
        public static string HkrEnumSubPathTemplate => @"SYSTEM\CurrentControlSet\Enum\{0}\Device Parameters";

        /// <summary>
        /// Folders that are unsafe together with everything beneath them.
        /// </summary>
        public static IReadOnlyCollection<Environment.SpecialFolder> UnsafeSpecialFoldersWithSubFolders { get; } = new[]
        {
            Environment.SpecialFolder.Windows,
            Environment.SpecialFolder.System,
            Environment.SpecialFolder.SystemX86,
        };

        /// <summary>
        /// Folders that are unsafe only as the folder itself; their sub-folders are allowed.
        /// </summary>
        public static IReadOnlyCollection<Environment.SpecialFolder> UnsafeSpecialFolders { get; } = new[]
        {
            Environment.SpecialFolder.Desktop,
            Environment.SpecialFolder.DesktopDirectory,
            Environment.SpecialFolder.MyDocuments,
            Environment.SpecialFolder.UserProfile,
        };
    }
}
