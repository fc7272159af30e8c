/*
 * Checks the INF model classes on lines built in code: DriverVer parsing and the comparer that
 * orders INFs by it, path-based INF equality, the choice of a models section by target OS
 * decoration and by hardware ID, and AddReg field, flag and value conversion. Line builds a
 * DirectiveBase from comma-separated text, and SectionBase groups such lines. The InfFile subclass
 * overrides its path, version and manufacturer sections, so no file or INF handle is needed.
 * FixedOsValidator fixes the running OS, so the result doesn't depend on the test machine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.CompatibilityValidator.Validators;
using Installer.Core.Managers.RegistryEditorOperation;
using Installer.Core.Models.DeviceReader.DeviceManagerApi;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.InfReader.Directives;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;
using Installer.Core.Models.InfReader.Sections.DirectivesSections.Registry.AddRegistry;
using Installer.Core.Models.InfReader.Sections.Manufacturer;
using Installer.Core.Models.InfReader.Sections.Models;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers.Factory;
using Installer.Core.Models.InfReader.Sections.Version;
using Installer.Core.WindowsApi.SetupApi;
using Microsoft.Win32;
using Xunit;
using SectionBase = Installer.Core.Models.InfReader.Sections.SectionBase;

namespace Installer.Tests.Core
{
    /// <summary>
    /// INF text reaches these classes through setupapi on Windows; here the directives and
    /// sections are built directly, and a section read from a file (no INF handle) comes back
    /// empty.
    /// </summary>
    public class InfReaderTests
    {
        private const string GfxId = @"PCI\VEN_8086&DEV_5932&SUBSYS_06111849&REV_08";

        /// <summary>
        /// Splits at every comma without trimming, so "4-1-2021, 1.2 " leaves " 1.2 " for
        /// DriverVerDirective to trim. A null values string gives an empty list, not a list with
        /// one empty value. Quotes and %...% tokens are left for the classes under test to handle.
        /// </summary>
        private static DirectiveBase Line(string section, string key, string values) =>
            new DirectiveBase(section, key, values?.Split(',').ToList() ?? new List<string>());

        /// <summary>
        /// INF whose path, version and manufacturer sections are set by the test. Passing null to
        /// the base and overriding these members means the comparers and validators only see what
        /// each test sets.
        /// </summary>
        private sealed class InfFile : GeneralInfFile
        {
            private readonly string _path;
            private readonly VersionSection _versionSection;
            private readonly ManufacturerSection _manufacturerSection;

            public InfFile(string path = null, string driverVer = null, ManufacturerSection manufacturerSection = null) : base(null)
            {
                _path = path;
                // The version section always holds one DriverVer line; when driverVer is null,
                // that line has no values.
                _versionSection = new VersionSection(new SectionBase("Version", new[] { Line("Version", "DriverVer", driverVer) }));
                _manufacturerSection = manufacturerSection;
            }

            public override string InfFilePath => _path;

            public override VersionSection VersionSection => _versionSection;

            public override ManufacturerSection ManufacturerSection => _manufacturerSection;
        }

        /// <summary>
        /// Reports Windows NT 10.0 build 19045 as the running OS, so a decoration naming build
        /// 16299 qualifies and one naming 22000 doesn't.
        /// </summary>
        private sealed class FixedOsValidator : OperatingSystemInfValidator
        {
            protected override OperatingSystem UserOsOperatingSystem => new OperatingSystem(PlatformID.Win32NT, new Version(10, 0, 19045));
        }

        /// <summary>
        /// Builds a Manufacturer section with one %Intel% entry whose values are a models section
        /// name followed by any target OS decorations.
        /// </summary>
        private static ManufacturerSection Manufacturer(string values) =>
            new ManufacturerSection(new SectionBase("Manufacturer", new[] { Line("Manufacturer", "%Intel%", values) }), null);

        /// <summary>
        /// Prints a models section's target OS as major.minor.build, or "none" when there is no
        /// target; a decoration without a build prints an empty build, so NTamd64.6.3 gives "6.3.".
        /// </summary>
        private static string Target(ModelsSection section) =>
            section.TargetOsVersion is { } t ? $"{t.OSMajorVersion}.{t.OSMinorVersion}.{t.BuildNumber}" : "none";

        /// <summary>
        /// DriverVer holds a date and then a version. The date accepts one-digit month and day
        /// separated by dashes, and spaces around the version are trimmed. With 14/04/2021 read
        /// month first and a non-numeric version, both parts come back null.
        /// </summary>
        [Theory]
        [InlineData("04/14/2021,31.0.15.1164", "2021-04-14", "31.0.15.1164")]
        [InlineData("4-1-2021, 1.2 ", "2021-04-01", "1.2")]
        [InlineData("14/04/2021,x.y", null, null)]
        public void DriverVerReadsItsDateAndVersion(string values, string expectedDate, string expectedVersion)
        {
            var driverVer = new DriverVerDirective(Line("Version", "DriverVer", values));

            Assert.Equal(expectedDate, driverVer.VersionDate?.ToString("yyyy-MM-dd"));
            Assert.Equal(expectedVersion, driverVer.VersionNumber?.ToString());
        }

        /// <summary>
        /// A later date wins even with a lower version (01/02 over 01/01), and with equal dates the
        /// higher version wins. The INF with no date but version 3.0 ranks above the dated one with
        /// 2.0. At the same date a missing version ranks lower, and a null INF ranks below any INF.
        /// </summary>
        [Theory]
        [InlineData("01/02/2021,1.0", "01/01/2021,2.0", 1)]
        [InlineData("01/01/2021,1.0", "01/01/2021,2.0", -1)]
        [InlineData(",3.0", "01/01/2021,2.0", 1)]
        [InlineData("01/01/2021", "01/01/2021,1.0", -1)]
        [InlineData(null, "01/01/2021,1.0", -1)]
        public void NewerInfIsTheLaterDateThenTheHigherVersion(string x, string y, int expectedSign)
        {
            var comparer = new InfVersionComparer();

            // A null x is passed as a real null, not as an InfFile with no DriverVer, so the
            // comparer's own null branch is exercised.
            Assert.Equal(expectedSign, Math.Sign(comparer.Compare(x is null ? null : new InfFile(driverVer: x), new InfFile(driverVer: y))));
        }

        [Fact]
        public void InfFilesAreTheSameFileByPathIgnoringCase()
        {
            // The first two paths differ only in case and count as one file; the third is in
            // another folder, so two remain.
            var files = new[] { new InfFile(@"C:\Drv\a.inf"), new InfFile(@"c:\drv\A.INF"), new InfFile(@"C:\Other\a.inf") };

            Assert.Equal(2, files.Distinct(new InfFileEqualityComparer()).Count());
        }

        [Theory]
        [InlineData("Intel.Mfg", "none")]
        [InlineData("Intel.Mfg, NTamd64.10.0...16299, NTamd64.10.0", "10.0.16299|10.0.")]
        public void ManufacturerEntryHasOneModelsSectionPerTargetOsDecoration(string values, string expectedTargets)
        {
            // The first value names the models section, and each further value is a target OS
            // decoration that yields a section of its own. A bare name yields one section with no
            // target, printed as "none".
            Assert.Equal(expectedTargets, string.Join("|", Manufacturer(values).ManufacturerEntries.Single().ModelsSections.Select(Target)));
        }

        [Theory]
        [InlineData("NTamd64.10.0...16299", "10.0.16299")]
        [InlineData("NTamd64.6.3", "6.3.")]
        [InlineData("NTamd64.10.0...22000", null)]
        [InlineData("NTamd64.10.0...16299|NTamd64.10.0...22000", "10.0.16299")]
        public void ModelsSectionIsChosenWhenItsTargetOsIsNotNewerThanTheRunningOs(string decorations, string expectedTarget)
        {
            var inf = new InfFile(manufacturerSection: Manufacturer("Intel.Mfg," + decorations.Replace('|', ',')));

            // With the OS fixed at 10.0.19045, sections for 10.0 build 16299 and for 6.3 are
            // supported and one for build 22000 isn't. From 16299 and 22000 together, only 16299
            // comes back, and SingleOrDefault also fails the test if more than one is returned.
            var chosen = new FixedOsValidator().GetModelsSectionsSupportingOs(inf);

            Assert.Equal(expectedTarget, chosen.Select(Target).SingleOrDefault());
        }

        /// <summary>
        /// CompatibilityValidationManager takes the models section the OS validator chose (above)
        /// and asks the identifier validator for the entry that lists the device.
        /// </summary>
        [Theory]
        [InlineData(@"PCI\VEN_8086&DEV_5932&SUBSYS_06111849&REV_08", "Gfx_Install")]
        [InlineData(@"pci\ven_8086&dev_5932&subsys_06111849", "Gfx_Install")]
        [InlineData(@"PCI\VEN_8086&DEV_5933", null)]
        public void ModelsEntryListingTheDevicesHardwareIdIsChosen(string infHardwareId, string expectedInstallSection)
        {
            // One models line whose key is the description token and whose values are the install
            // section name followed by the INF's hardware ID; the section targets NTamd64.10.0.
            var models = new ModelsSection(new SectionBase("Intel.Mfg.NTamd64.10.0", new[] { Line(null, "%Gfx%", "Gfx_Install," + infHardwareId) }), null, new TargetOSVersion("NTamd64.10.0"));
            // The device's HardwareIds are set directly from the PCI ID. Matching ignores case and
            // accepts an INF ID without the REV part, while a different device ID gives no entry,
            // so ?. yields null.
            var device = new GeneralDevice(new DeviceInfo(new IntPtr(1), default(SetupApi.SP_DEVINFO_DATA)))
            {
                HardwareIds = new[] { GfxId }.Select(new IdentifierFactory().CreateIdentifier).ToList(),
            };

            Assert.Equal(expectedInstallSection, new IdentifierInfValidator(device).EstimateModelsEntryForDevice(models)?.InstallSectionName);
        }

        [Fact]
        public void AddRegLineFieldsAreReadByPositionWithoutQuotes()
        {
            // Fields are read by position: root, subkey, value name, flags, then values. Quotes
            // are removed from the subkey and the value, %REG_DWORD% becomes flag 0x00010001, and
            // the space before "0" is trimmed.
            var entry = new AddRegistryEntry(Line(null, null, "HKR,\"Sub\\Key\",InstallDrvType,%REG_DWORD%, \"0\""));

            Assert.Equal(("HKR", "Sub\\Key", "InstallDrvType", (int?)0x00010001), (entry.RegRoot, entry.SubKey, entry.ValueEntryName, entry.Flags));
            Assert.Equal(new[] { "0" }, entry.Values);
            // ToString joins root, subkey and value name with backslashes and puts the values
            // after " = ".
            Assert.Equal("HKR\\Sub\\Key\\InstallDrvType = 0", entry.ToString());
        }

        [Theory]
        [InlineData("0x00010001", 0x00010001)]
        [InlineData("65536", 0x00010000)]
        [InlineData("%reg_expand_sz%", 0x00020000)]
        [InlineData("%REG_QWORD%", null)]
        [InlineData("", null)]
        public void AddRegFlagsAreHexDecimalOrARegistryTypeToken(string flags, int? expected)
        {
            // Flags are read as 0x-prefixed hex or as decimal (65536 is 0x00010000), or as a
            // %REG_...% token matched regardless of case; %REG_QWORD% and an empty field both give
            // null.
            Assert.Equal(expected, new AddRegistryEntry(Line(null, null, $"HKR,,Value,{flags},x")).Flags);
        }

        /// <summary>
        /// The value converter shapes values by kind: DWORD text parses as 0x hex or as decimal,
        /// string kinds join values with a space, MULTI_SZ keeps them as an array, and BINARY reads
        /// each value as a hex byte. An empty flags field gives String.
        /// </summary>
        [Theory]
        [InlineData("%REG_DWORD%", "0x1F", RegistryValueKind.DWord, 31)]
        [InlineData("0x00010003", "31", RegistryValueKind.DWord, 31)] // REG_DWORD with FLG_ADDREG_NOCLOBBER
        [InlineData("%REG_SZ%", "a,b", RegistryValueKind.String, "a b")]
        [InlineData("", "a", RegistryValueKind.String, "a")]
        [InlineData("%REG_EXPAND_SZ%", "%SystemRoot%,x", RegistryValueKind.ExpandString, "%SystemRoot% x")]
        [InlineData("%REG_MULTI_SZ%", "a,b", RegistryValueKind.MultiString, new[] { "a", "b" })]
        [InlineData("%REG_BINARY%", "01,ff", RegistryValueKind.Binary, new byte[] { 0x01, 0xff })]
        public void AddRegEntryGivesTheRegistryValueAndKindToWrite(string flags, string values, RegistryValueKind expectedKind, object expectedValue)
        {
            var entry = new AddRegistryEntry(Line(null, null, $"HKR,,Value,{flags},{values}"));

            // The parsed flags are turned back into decimal text here, so 0x00010001 arrives as
            // "65537" and the kind parser has to accept decimal; no flags gives an empty string.
            Assert.Equal(expectedKind, RegistryKeysParser.ConvertFlagToRegistryValueKind(entry.Flags?.ToString() ?? string.Empty));
            Assert.Equal(expectedValue, RegistryKeysParser.ConvertToRegistryKeyObject(entry));
        }
    }
}
