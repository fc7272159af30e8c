using Installer.Core.Models.InfReader.Directives;
using Installer.Core.Models.InfReader.Sections.DestinationDirs;
using Installer.Core.Models.InfReader.Sections.Manufacturer;
using Installer.Core.Models.InfReader.Sections.Models;
using Installer.Core.Models.InfReader.Sections.Version;

using System;
using System.Collections.Generic;

namespace Installer.Core.Models.InfReader.InfFiles
{
    public interface IInfFile
    {
        InfFileInfoSet InfFileInfoSet { get; }

        bool IsIntelManufacturer { get; }

        /// <summary>
        /// Tells, whether the driver is digitally signed or not.
        /// True when YES.
        /// FALSE when NO.
        /// </summary>
        bool IsDigitalSigned { get; }

        /// <summary>
        /// Provides info whether the Inf File is in use by any device.
        /// </summary>
        AsyncLazy<bool> IsInUseByAnyDevice
        {
            // Held apart from the file data, since whether a device uses the INF depends on system
            // state.
            get;
        }

        /// <summary>
        /// Inf FILE PATH.
        /// E.g. c:\Windows\System32\DriverStore\FileRepository\igdlh64.inf_amd64_354bc17aec8dddb1\igdlh64.inf.
        /// </summary>
        string InfFilePath
        {
            get;
        }

        /// <summary>
        /// Version of the inf file.
        /// </summary>
        Version Version
        {
            // System.Version compares numerically, so 31.0.101 ranks above 9.0.0, unlike string
            // order.
            get;
        }

        VersionSection VersionSection
        {
            get;
        }

        ManufacturerSection ManufacturerSection
        {
            get;
        }

        DestinationDirsSection DestinationDirsSection
        {
            get;
        }

        /// <summary>
        /// A collection, since one INF Manufacturer section can list several Models sections, one
        /// per target platform decoration.
        /// </summary>
        ICollection<ModelsSection> ModelsSections
        {
            get;
        }

        /// <summary>
        /// CopyFiles directives of every DDInstall section of the given install section name, as
        /// a models entry names it.
        /// </summary>
        ICollection<CopyFilesDirective> CollectCopyFilesDirectivesForModelsEntry(string installSectionName);
    }
}
