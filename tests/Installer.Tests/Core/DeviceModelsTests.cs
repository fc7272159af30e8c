/*
 * Checks how device models and hardware-ID identifiers are built without real hardware. The
 * Display, Media and General subclasses answer TryGetProperty from a dictionary, so each test
 * picks the property values that the base model then reads. The identifier tests call
 * IdentifierFactory directly on hardware-ID text. The model tests fill the hardware-IDs or
 * manufacturer key and read HardwareIds or IsIntelDevice back. The factory test hands
 * DeviceFactory a DeviceInfo whose only set field is the setup class GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Models.DeviceReader.DeviceManagerApi;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.DeviceReader.Devices.Factory;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers.Factory;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers.IdentifierTypes;
using Installer.Core.WindowsApi.SetupApi;
using Xunit;

namespace Installer.Tests.Core
{
    /// <summary>
    /// Device models are built from a DeviceInfo with a dummy handle; their properties, which
    /// setupapi gives on Windows, come from the overridable TryGetProperty.
    /// </summary>
    public class DeviceModelsTests
    {
        /// <summary>
        /// Setup class GUID for which DeviceFactory is expected to return a DisplayDevice, as the
        /// last theory checks.
        /// </summary>
        private const string DisplayClass = "4d36e968-e325-11ce-bfc1-08002be10318";
        /// <summary>
        /// Sample hardware IDs, one for each identifier kind the factory tells apart: a PCI ID with
        /// subsystem and revision parts, an ACPI ID that parses as a PNP identifier, and an HDAUDIO
        /// ID that only fits the unknown identifier.
        /// </summary>
        private const string GfxId = @"PCI\VEN_8086&DEV_5932&SUBSYS_06111849&REV_08";
        private const string PnpId = @"ACPI\PNP0A08";
        private const string AudioId = @"HDAUDIO\FUNC_01&VEN_8086&DEV_280B";

        /// <summary>
        /// Builds the DeviceInfo that the model constructors need; callers pass a class GUID only
        /// when DeviceFactory has to choose a model from it.
        /// </summary>
        private static DeviceInfo Info(Guid classGuid = default) =>
            new DeviceInfo(new IntPtr(1), new SetupApi.SP_DEVINFO_DATA { ClassGuid = classGuid });

        /// <summary>
        /// Answers TryGetProperty for the test models: a key missing from the dictionary gives
        /// default(T), for example null for a string, and a present value is cast, so a stored
        /// value of the wrong type throws InvalidCastException.
        /// </summary>
        private static T Property<T>(IDictionary<GenericDevicePropertyKey, object> properties, GenericDevicePropertyKey key) =>
            properties.TryGetValue(key, out var value) ? (T)value : default;

        /// <summary>
        /// Display model whose properties come from the given dictionary; Media and General below
        /// do the same for their own base models, so base-class properties such as HardwareIds read
        /// whatever the test stored.
        /// </summary>
        private sealed class Display : DisplayDevice
        {
            private readonly IDictionary<GenericDevicePropertyKey, object> _properties;

            public Display(IDictionary<GenericDevicePropertyKey, object> properties) : base(Info()) => _properties = properties;

            public override T TryGetProperty<T>(GenericDevicePropertyKey property) => Property<T>(_properties, property);
        }

        private sealed class Media : MediaDevice
        {
            private readonly IDictionary<GenericDevicePropertyKey, object> _properties;

            public Media(IDictionary<GenericDevicePropertyKey, object> properties) : base(Info()) => _properties = properties;

            public override T TryGetProperty<T>(GenericDevicePropertyKey property) => Property<T>(_properties, property);
        }

        private sealed class General : GeneralDevice
        {
            private readonly IDictionary<GenericDevicePropertyKey, object> _properties;

            public General(IDictionary<GenericDevicePropertyKey, object> properties) : base(Info()) => _properties = properties;

            public override T TryGetProperty<T>(GenericDevicePropertyKey property) => Property<T>(_properties, property);
        }

        /// <summary>
        /// Each text goes through CreateIdentifier, and the expected type is the first identifier
        /// kind whose pattern fits. The enumerator is the part before the backslash, or "*" for a
        /// bare ID like "*PNP0A03". Whitespace-only text gives no identifier, so the type and the
        /// enumerator both reach the asserts as null through the ?. operators.
        /// </summary>
        [Theory]
        [InlineData(GfxId, typeof(PciDeviceIdentifier), "PCI")]
        [InlineData(PnpId, typeof(PnpDeviceIdentifier), "ACPI")]
        [InlineData("*PNP0A03", typeof(PnpDeviceIdentifier), "*")]
        [InlineData(AudioId, typeof(UnknownDeviceIdentifier), "HDAUDIO")]
        [InlineData("  ", null, null)]
        public void HardwareIdTextBecomesTheFirstIdentifierTypeThatFits(string text, Type expectedType, string expectedEnumerator)
        {
            var identifier = new IdentifierFactory().CreateIdentifier(text);

            Assert.Equal(expectedType, identifier?.GetType());
            Assert.Equal(expectedEnumerator, identifier?.Enumerator);
        }

        /// <summary>
        /// In the full ID the SUBSYS field has eight digits; DeviceVendorSubSystemId keeps the
        /// whole field and SigDeviceVendorSubSystemId its last four, so 06111849 gives 1849. A
        /// four-digit SUBSYS gives no second part, and an ID without SUBSYS leaves both null.
        /// </summary>
        [Theory]
        [InlineData(GfxId, "06111849", "1849")]
        [InlineData(@"PCI\VEN_8086&DEV_5932&SUBSYS_0611", "0611", null)]
        [InlineData(@"PCI\VEN_8086&DEV_5932&REV_08", null, null)]
        public void PciIdentifierReadsItsSubsystemPart(string text, string expectedSubSystem, string expectedSubSystemVendor)
        {
            // The static overload is told the identifier type instead of matching patterns, and
            // its result is cast to read the PCI-only parts.
            var identifier = (PciDeviceIdentifier)IdentifierFactory.CreateIdentifier(text, IdentifierType.PCI);

            Assert.Equal(expectedSubSystem, identifier.DeviceVendorSubSystemId);
            Assert.Equal(expectedSubSystemVendor, identifier.SigDeviceVendorSubSystemId);
        }

        /// <summary>
        /// Both models get the same four IDs, including an empty string. The display model keeps
        /// only one, as a PciDeviceIdentifier, while the media model keeps three of the four as
        /// UnknownDeviceIdentifier, even though it is given PCI and ACPI text.
        /// </summary>
        [Theory]
        [InlineData("display", "PciDeviceIdentifier")]
        [InlineData("media", "UnknownDeviceIdentifier,UnknownDeviceIdentifier,UnknownDeviceIdentifier")]
        public void EachDeviceKindReadsItsHardwareIdsAsItsIdentifierType(string kind, string expectedTypes)
        {
            var properties = new Dictionary<GenericDevicePropertyKey, object>
            {
                [DevicePropertiesRepository.DeviceHardwareIds] = new[] { GfxId, PnpId, AudioId, "" },
            };
            IDevice device = kind == "display" ? new Display(properties) : new Media(properties);

            // Names are sorted ordinally so that the joined string doesn't depend on the order in
            // which the model returns its IDs.
            var types = device.HardwareIds.Select(id => id.GetType().Name).OrderBy(name => name, StringComparer.Ordinal);

            Assert.Equal(expectedTypes, string.Join(",", types));
        }

        [Theory]
        [InlineData("Intel Corporation", true)]
        [InlineData("Other Vendor Inc.", false)]
        [InlineData(null, false)]
        public void DeviceIsIntelWhenItsManufacturerNamesIntel(string manufacturer, bool expected)
        {
            // IsIntelDevice is read from the manufacturer property. A null manufacturer, which is
            // also what Property gives for a missing key, counts as not Intel.
            var device = new General(new Dictionary<GenericDevicePropertyKey, object>
            {
                [DevicePropertiesRepository.DeviceManufacturer] = manufacturer,
            });

            Assert.Equal(expected, device.IsIntelDevice);
        }

        // The System and USB classes (listed, with no own model) log the device's description,
        // which setupapi reads, so they can't run here.
        [Theory]
        [InlineData(DisplayClass, typeof(DisplayDevice))]
        [InlineData("12345678-1234-1234-1234-123456789abc", typeof(GeneralDevice))]
        public async Task DeviceSetupClassChoosesTheDeviceModel(string classGuid, Type expectedType)
        {
            // Only the class GUID drives the choice: the display GUID gives DisplayDevice, and a
            // GUID the factory doesn't list falls back to GeneralDevice.
            var device = await new DeviceFactory().CreateDeviceAsync(Info(new Guid(classGuid)));

            Assert.IsType(expectedType, device);
        }
    }
}
