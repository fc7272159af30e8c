namespace Installer.Core.Models.InfReader.Sections {
    public static class Constants {
        /// <summary>
        /// Base of number when reading prefixed numbers <br/>
        /// e.g. 0x3472 prefix 0x is odered by specification to be hexadecimal number in INF files.
        /// </summary>
        public static int PrefixedNumberBase => 16;

        public static string VersionSectionName => "Version";

        public static string ManufacturerSectionName => "Manufacturer";

        public static string DestinationDirsSectionName => "DestinationDirs";

        public static string PackageInfoSectionName => "PackageInfo";

        public static string DefaultDestDirName => "DefaultDestDir";
    }
}
