/*
 * Lazily reads and caches parts of one INF file described by an InfFileInfoSet: the Version,
 * Manufacturer and DestinationDirs sections, the models sections of all manufacturer entries, the
 * driver version, and whether the provider is one of the known Intel names. Each property builds
 * its value on first read and stores it in a backing field. Where a builder can leave a null or
 * empty value, the next read tries again. The Version, VersionSection and DestinationDirs getters
 * log exceptions instead of throwing. CopyFiles directives come from the DDInstall sections that
 * DDInstallFactory builds, and the device check compares the INF path with each device's driver
 * store path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Installer.Core.Models.InfReader.Directives;
using Installer.Core.Models.InfReader.Sections.DDInstall.Factory;
using Installer.Core.Models.InfReader.Sections.DestinationDirs;
using Installer.Core.Models.InfReader.Sections.Manufacturer;
using Installer.Core.Models.InfReader.Sections.Models;
using Installer.Core.Models.InfReader.Sections.Version;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.SetupApi;

namespace Installer.Core.Models.InfReader.InfFiles
{
    public abstract class InfFileBase : IInfFile
    {
        #region Private data

        /// <summary>
        /// Nullable so that a false answer is cached too; null means the check has not run yet.
        /// </summary>
        private bool? _isIntelManufacturer;

        /// <summary>
        /// Stays at its default while VersionSection or DriverVer is missing, so each read of
        /// Version re-runs the lookup.
        /// </summary>
        private Version _version;

        private VersionSection _versionSection;

        private ManufacturerSection _manufacturerSection;

        /// <summary>
        /// An empty list marks "not read yet", so an INF whose manufacturer entries yield no models
        /// sections is flattened again on every read.
        /// </summary>
        private ICollection<ModelsSection> _modelsSections =
            new List<ModelsSection>();

        private DestinationDirsSection _destinationDirsSection;

        /// <summary>
        /// The device check is only wrapped in AsyncLazy here; the constructor does not run or
        /// await it.
        /// </summary>
        protected InfFileBase(InfFileInfoSet infInfoSet)
        {
            InfFileInfoSet = infInfoSet;

            IsInUseByAnyDevice = new AsyncLazy<bool>(IsInUseByAnyDeviceAsync);
        }

        #endregion

        #region Interface implementation

        public InfFileInfoSet InfFileInfoSet { get; }

        public virtual string InfFilePath => InfFileInfoSet.InfFilePath;

        /// <summary>
        /// Not cached: every read calls SetupApi.VerifyInfFile again.
        /// </summary>
        public virtual bool IsDigitalSigned =>
            SetupApi.VerifyInfFile(InfFilePath);

        /// <summary>
        /// The provider is compared case-insensitively with each known name, so "INTEL" matches
        /// "Intel". A missing VersionSection or Provider gives false, and that false is cached.
        /// </summary>
        public virtual bool IsIntelManufacturer =>
            _isIntelManufacturer ??=
                Constants.IntelManufacturerPossibleNames
                    .Any(n => VersionSection?.Provider?.Equals(n,
                        StringComparison.OrdinalIgnoreCase) is true);

        /// <summary>
        /// Flattens the ModelsSections of every manufacturer entry into one list; a missing
        /// manufacturer section or entry list gives a new empty list.
        /// </summary>
        public virtual ICollection<ModelsSection> ModelsSections =>
            _modelsSections.Count == 0
                ? (_modelsSections = ManufacturerSection?
                    .ManufacturerEntries?
                    .SelectMany(ent => ent.ModelsSections)
                    .ToList() ?? new List<ModelsSection>())
                : _modelsSections;

        /// <summary>
        /// ??= stores only non-null results, so after a failed read (null) the section is looked up
        /// again next time.
        /// </summary>
        public virtual DestinationDirsSection DestinationDirsSection =>
            _destinationDirsSection ??=
                GetDestinationDirsSection();

        public virtual Version Version
        {
            get
            {
                if (_version == default)
                {
                    try
                    {
                        // Reading DriverVer can throw; the exception is logged and _version keeps
                        // its current value.
                        _version = VersionSection?.DriverVer?.VersionNumber;
                    }
                    catch (Exception e)
                    {
                        Logger.Exception(e,
                            $"Something went wrong while collecting information about version of the INF file. Path = \"{InfFilePath ?? "NULL"}\".");
                    }
                }

                return _version;
            }
        }

        public virtual ManufacturerSection ManufacturerSection
        {
            get
            {
                // There is no try/catch here, so a failure in GetInfSectionData or in the
                // constructor reaches the caller and the field stays null.
                if (_manufacturerSection is null)
                {
                    var manufacturerSectionBase =
                        InfFileHelpers.GetInfSectionData(InfFileInfoSet,
                            Sections.Constants.ManufacturerSectionName, true);

                    _manufacturerSection =
                        new ManufacturerSection(manufacturerSectionBase,
                            InfFileInfoSet);
                }

                return _manufacturerSection;
            }
        }

        public virtual VersionSection VersionSection
        {
            get
            {
                if (_versionSection is null)
                {
                    // On failure the exception is logged and null is returned, and the next read
                    // retries.
                    try
                    {
                        var secBase =
                            InfFileHelpers.GetInfSectionData(InfFileInfoSet,
                                Sections.Constants.VersionSectionName, true);

                        _versionSection = new VersionSection(secBase);
                    }
                    catch (Exception e)
                    {
                        Logger.Exception(e);
                    }
                }

                return _versionSection;
            }
        }

        public virtual AsyncLazy<bool> IsInUseByAnyDevice { get; }

        /// <summary>
        /// Reads the CopyFiles directives of the main DDInstall section and of each of its
        /// suffixed sections (.HW, .Services, ...). A null or missing section name is logged and
        /// gives an empty list.
        /// </summary>
        public virtual ICollection<CopyFilesDirective> CollectCopyFilesDirectivesForModelsEntry(string installSectionName)
        {
            try
            {
                // The main section comes first, followed by its suffixed sections in enum order. A
                // section whose SectionBase is null adds nothing, and only directives that pass
                // CopyFilesDirective.Condition are wrapped.
                return new DDInstallFactory(InfFileInfoSet)
                    .CreateAllDDInstallSections(installSectionName)
                    .SelectMany(sec => sec.SectionBase?.Directives ?? Enumerable.Empty<DirectiveBase>())
                    .Where(dir => CopyFilesDirective.Condition(dir))
                    .Select(dir => new CopyFilesDirective(dir, InfFileInfoSet))
                    .ToList();
            }
            catch (Exception e)
            {
                Logger.Exception(e,
                    $"Something went wrong while collecting CopyFiles directives. Section name = \"{installSectionName ?? "NULL"}\", Path = \"{InfFilePath ?? "NULL"}\".");
            }

            return new List<CopyFilesDirective>();
        }

        #endregion

        #region Private methods

        private DestinationDirsSection GetDestinationDirsSection()
        {
            try
            {
                var secBase = InfFileHelpers.GetInfSectionData(InfFileInfoSet,
                    Sections.Constants.DestinationDirsSectionName, true);

                return new DestinationDirsSection(secBase,
                    InfFileInfoSet);
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }

            return null;
        }

        /// <summary>
        /// Awaits the shared device list from the singleton and reports true if any device's driver
        /// store path equals InfFilePath, ignoring case. Devices with a null path never match, and
        /// any exception is logged and gives false.
        /// </summary>
        private async Task<bool> IsInUseByAnyDeviceAsync()
        {
            try
            {
                var devices =
                    await SingletonBase<DevicesCollectionUtility>.Instance
                        .IntelGfxAndOtherDevices;

                return devices.Any(d =>
                    d.DriverStoreLocationPath?.Equals(InfFilePath,
                        StringComparison.OrdinalIgnoreCase) ?? false);
            }
            catch (Exception e)
            {
                Logger.Exception(e,
                    $"Something went wrong while checking if INF file is in use by any device.");
            }

            return false;
        }

        #endregion
    }
}
