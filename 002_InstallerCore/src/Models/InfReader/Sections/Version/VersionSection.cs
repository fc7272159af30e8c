using System;
using System.Linq;

using Installer.Core.Models.InfReader.Directives;

namespace Installer.Core.Models.InfReader.Sections.Version {
    /// <summary>
    /// Identification section which enables Windows to perform version checking on INF files. <br/>
    /// REQUIRED SECTION. <br/>
    /// NOTE: Name of the section CAN BE DIFFERENT. But <see cref="VersionSectionName"/> is typical one.<br/>
    /// This section typically contains entries like (but not only these for example):
    /// <list type="bullet">
    /// <item>
    /// <term>Class</term>
    /// <description>Specifies Setup Class for the device instances associated with the device setup class <br/>
    /// <b>Entry is OPTIONAL！</b></description>
    /// </item>
    /// <item>
    /// <term>ClassGuid</term>
    /// <description>Specifies GUIC for the Class entry <br/>
    /// <b>Entry is REQUIRED if Class entry is specified</b></description>
    /// </item>
    /// <item>
    /// <term>Signature</term>
    /// <description>Specifies INF signature which is INEVITABLY tied to the platform <br/>
    /// <b>Entry is REQUIRED！</b></description>
    /// </item>
    /// <item>
    /// <term>Provider</term>
    /// <description>Specifies provider (company or person) of the driver <br/>
    /// <b>Entry is REQUIRED!</b></description>
    /// </item>
    /// <item>
    /// <term>DriverVer</term>
    /// <description>[mm/dd/yyyy[,w.x.y.z]] Date which can be set to the new date of creation(modification) of the driver
    /// and the version number of the new driver. <br/>
    /// <b>Entry is OPTIONAL！</b></description>
    /// </item>
    /// <item>
    /// <term>ExtensionId</term>
    /// <description>ExtensionId is a string consisting of 36-character GUID and can be up to 38 characters. <br/>
    /// Used with extension INF files.</description>
    /// </item>
    /// <item>
    /// <term>LayoutFile</term>
    /// <description>Specifies which <b>Layout.inf</b> file contains file layout(s) <br/>
    /// Used with extension INF files.</description>
    /// </item>
    /// <item>
    /// <term>CatalogFile</term>
    /// <description>filename of catalog file <br/>
    /// <b>Entry is OPTIONAL！</b></description>
    /// </item>
    /// <item>
    /// <term>CatalogFile.[platform-extension]</term>
    /// <description>catalog file for specific platform <br/>
    /// <p>Example:</p>
    /// <p><b>CatalogFile.NTx86</b> means that this INF section applies to x86 PCs </p>
    /// <p><b>CatalogFile.NTx86, CatalogFile.NTia64</b> means that this INF section applies to x86 and ia64 PCs </p>
    /// <p><b>CatalogFile.NT.x86</b> also means that this INF section applies to x86 PCs but it is no longer used</p>
    /// <p><b>CatalogFile</b> means that this INF section applies to all platforms</p>
    ///
    /// <p>CatalogFile.NTx86, CatalogFile.NTia64 is length - this is what software has to evaluate while checking which platform
    /// this INF supports and which sections can be ignored</p>
    /// </description>
    /// </item>
    /// </list>
    /// </summary>
    public class VersionSection
    {
        /// <summary>
        /// Typical name of the section. Sections are recognised by Condition, not by this name.
        /// </summary>
        public static readonly string VersionSectionName = Constants.VersionSectionName;

        private readonly SectionBase _sectionBase;

        private string? _signature;
        private string? _class;
        private string? _classGuid;
        private string? _provider;
        private DriverVerDirective? _driverVer;
        private string? _extensionId;
        private string? _layoutFile;
        private string? _catalogFile;
        private string? _catalogFileNt;
        private string? _catalogFileNtx86;
        private string? _catalogFileNtia64;
        private string? _catalogFileNtamd64;
        private string? _catalogFileNtarm;
        private string? _catalogFileNtarm64;

        /// <summary>
        /// Directive lookups are lazy and cached per property. Directives added to the section
        /// after the first read of a property are not seen by it.
        /// </summary>
        public VersionSection(SectionBase sectionBase) {
            _sectionBase = sectionBase;
        }

        /// <summary>
        /// A section counts as a Version section only if it has both a Signature and a DriverVer
        /// directive, with keys compared case-insensitively. A section with Signature but no
        /// DriverVer is rejected.
        /// </summary>
        public static Predicate<SectionBase> Condition => sec =>
            sec.Directives?.Any(dir => dir.Key.Equals(Directives.Constants.SignatureDirectiveKey,
                                                      StringComparison.OrdinalIgnoreCase) == true) == true &&
            sec.Directives?.Any(dir => dir.Key.Equals(Directives.Constants.DriverVerDirectiveKey,
                                                      StringComparison.OrdinalIgnoreCase)) == true;

        /// <summary>
        /// The first matching directive wins, and its values are joined into one string. A null
        /// result is not cached, so the lookup is repeated on every read.
        /// </summary>
        public string? Signature =>
            _signature ??= _sectionBase.Directives
                                       .FirstOrDefault(k => k.Key.Equals(Directives.Constants.SignatureDirectiveKey,
                                                                         StringComparison.OrdinalIgnoreCase))?.ValuesInString;

        public string? Class => _class ??= _sectionBase.Directives
                                                      .FirstOrDefault(k => k.Key.Equals(Directives.Constants.ClassDirectiveKey,
                                                                                        StringComparison.OrdinalIgnoreCase))?
                                                      .ValuesInString;

        public string? ClassGuid => _classGuid ??= _sectionBase.Directives
                                                              .FirstOrDefault(k => k.Key.Equals(Directives.Constants
                                                                                                         .ClassGuidDirectiveKey,
                                                                                                StringComparison
                                                                                                    .OrdinalIgnoreCase))?.ValuesInString;

        public string? Provider => _provider ??= _sectionBase.Directives
                                                            .FirstOrDefault(k => k.Key.Equals(Directives.Constants.ProviderDirectiveKey,
                                                                                              StringComparison.OrdinalIgnoreCase))?
                                                            .ValuesInString;

        public DriverVerDirective? DriverVer {
            get {
                if (_driverVer is null) {
                    // This key comparison is ordinal and case-sensitive, unlike the other
                    // properties. A key such as "driverver" passes Condition but leaves this
                    // property null.
                    var driverVerDir = _sectionBase.Directives?.FirstOrDefault(dir =>
                        dir.Key == Directives.Constants.DriverVerDirectiveKey);

                    if (driverVerDir != null) {
                        _driverVer = new DriverVerDirective(driverVerDir);
                    }
                }

                return _driverVer;
            }
        }

        /// <summary>
        /// Matched against a literal key, not a constants entry. The comparison is still
        /// case-insensitive.
        /// </summary>
        public string? ExtensionId => _extensionId ??= _sectionBase.Directives
                                                                   .FirstOrDefault(k => k.Key.Equals("ExtensionId",
                                                                                                     StringComparison
                                                                                                         .OrdinalIgnoreCase))
                                                                   ?.ValuesInString;

        public string? LayoutFile => _layoutFile ??= _sectionBase.Directives
                                                                .FirstOrDefault(k =>
                                                                                    k.Key.Equals(Directives.Constants.LayoutFileDirectiveKey,
                                                                                                 StringComparison.OrdinalIgnoreCase))?
                                                                .ValuesInString;

        public string? CatalogFile => _catalogFile ??= _sectionBase.Directives
                                                                  .FirstOrDefault(k => k.Key.Equals(Directives.Constants
                                                                                                             .CatalogFileDirectiveKey,
                                                                                                    StringComparison.OrdinalIgnoreCase))
                                                                  ?.ValuesInString;

        /// <summary>
        /// Every CatalogFile variant is read independently. An INF may define several of them, one
        /// per platform.
        /// </summary>
        public string? CatalogFileNt => _catalogFileNt ??= _sectionBase.Directives
                                                                      .FirstOrDefault(k => k.Key.Equals(Directives.Constants
                                                                                                                 .CatalogFileNtDirectiveKey,
                                                                                                        StringComparison
                                                                                                            .OrdinalIgnoreCase))
                                                                      ?.ValuesInString;

        public string? CatalogFileNtx86 => _catalogFileNtx86 ??= _sectionBase.Directives
                                                                            .FirstOrDefault(k => k.Key.Equals(Directives.Constants
                                                                                                                   .CatalogFileNtx86DirectiveKey,
                                                                                                              StringComparison
                                                                                                                  .OrdinalIgnoreCase))
                                                                            ?.ValuesInString;

        public string? CatalogFileNtia64 => _catalogFileNtia64 ??= _sectionBase.Directives
                                                                              .FirstOrDefault(k => k.Key.Equals(Directives.Constants
                                                                                                                     .CatalogFileNtia64DirectiveKey,
                                                                                                                StringComparison
                                                                                                                    .OrdinalIgnoreCase))
                                                                              ?.ValuesInString;

        public string? CatalogFileNtamd64 => _catalogFileNtamd64 ??= _sectionBase.Directives
                                                                                .FirstOrDefault(k => k.Key
                                                                                                      .Equals(Directives.Constants
                                                                                                                  .CatalogFileNtamd64DirectiveKey,
                                                                                                              StringComparison
                                                                                                                  .OrdinalIgnoreCase))
                                                                                ?.ValuesInString;

        public string? CatalogFileNtarm => _catalogFileNtarm ??= _sectionBase.Directives
                                                                            .FirstOrDefault(k => k.Key.Equals(Directives.Constants
                                                                                                                   .CatalogFileNtarmDirectiveKey,
                                                                                                              StringComparison
                                                                                                                  .OrdinalIgnoreCase))
                                                                            ?.ValuesInString;

        public string? CatalogFileNtarm64 => _catalogFileNtarm64 ??= _sectionBase.Directives
                                                                                .FirstOrDefault(k => k.Key
                                                                                                      .Equals(Directives.Constants
                                                                                                                  .CatalogFileNtarm64DirectiveKey,
                                                                                                              StringComparison
                                                                                                                  .OrdinalIgnoreCase))
                                                                                ?.ValuesInString;
    }
}
