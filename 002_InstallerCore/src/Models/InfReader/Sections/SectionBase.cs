using System;
using System.Collections.Generic;
using System.Linq;

using Installer.Core.Models.InfReader.Directives;

namespace Installer.Core.Models.InfReader.Sections
{
    /// <summary>
    /// Base for all sections in INF file. <br/>
    /// For example:
    /// <code>
    ///  [Version]                                                 <--| SECTION NAME
    ///  Signature = "$WINDOWS NT$"                                <--| DIRECTIVE KEY and DIRECTIVE VALUE
    ///  Class = DISPLAY                                           <--| DIRECTIVE KEY and DIRECTIVE VALUE
    ///  ClassGuid = {4d36e968-e325-11ce-bfc1-08002be10318}        <--| DIRECTIVE KEY and DIRECTIVE VALUE
    ///  Provider = %NVIDIA%                                       <--| DIRECTIVE KEY and DIRECTIVE VALUE
    ///  DriverVer = 04/14/2021,31.0.15.1164                       <--| DIRECTIVE KEY and DIRECTIVE VALUE
    ///  CatalogFile = nvami.cat                                   <--| DIRECTIVE KEY and DIRECTIVE VALUE
    ///  
    ///  ;Driver                                                   <--| commentary which has nothing with INF standardized format
    ///  [DestinationDirs]                                         <--| SECTION NAME
    ///  UninstallNvCPL_NV_INSTALLnetshellx86 = 10,"Network and Dial-up Connections"  <--| DIRECTIVE KEY and DIRECTIVE VALUES
    /// </code>
    /// So in this small example we can vividly see the structure of these files. <br/>
    /// <b>WATCH OUT</b>: When the same section has specified another directives or values which are already set,
    /// then rule is that new directive or new values are appended to the already existing directive values,
    /// BUT IT DEPENDS ON WHICH SECTION THEN DIRECTIVE OR VALUE CAN BE APPENDED TO THE ALREADY EXISTING ONES.
    /// <b>EXAMPLE</b>:
    /// <code>
    ///  [Version]
    ///  Class = Display       <--| this value and this directive key will be appended to the already EXISTING DIRECTIVES
    ///                              with the same section name, so [Version] in this very example
    ///  Class = Display2?     <--| this value and this directive key will not be appended to these EXISTING directives
    ///
    ///  [RandomSectionNameIDK]                <--| EXISTING SECTION (there is no difference which one it is)
    ///  RandomKey = RandomValue, RandomValue2 <--| EXISTING DIRECTIVE with key = RandomKey and values = RandomValue AND Random Value2
    ///  RandomKey = RandomValue3 <--| this value and this directive key WILL BE APPENDED to the EXISTING SECTION so it will be
    ///                               new directive in this section with key = RandomKey and values = RandomValue3
    ///
    ///  [RandomSectionNameIDK] <--| this is existing section
    ///  RandomKey = RandomValue3, RandomValue4
    ///
    ///  If there is another section in this INF file then this overlapping rule WILL NOT affect it
    ///  It will be insert as new section with his own directives and values
    /// </code>
    /// </summary>
    public class SectionBase
    {
        public SectionBase(string sectionName, ICollection<DirectiveBase>? directives) {
            SectionName = sectionName;
            // Each directive is rebuilt with this section's name, so copies taken from another
            // section are re-owned. A null collection gives an empty list.
            Directives = directives?.Select(dir => new DirectiveBase(sectionName, dir.Key, dir.Values))
                                   .ToList() ?? new List<DirectiveBase>();
        }

        /// <summary>
        /// Empty section with no name, used when there is nothing to read yet.
        /// </summary>
        public SectionBase() {
            SectionName = string.Empty;
            Directives = new List<DirectiveBase>();
        }

        public string SectionName { get; set; }

        public ICollection<DirectiveBase> Directives { get; set; }

        /// <summary>
        /// Two sections are equal only when they are of the exact same runtime type, have the same
        /// ordinal (case-sensitive) name, and hold the same directives in the same order.
        /// </summary>
        public override bool Equals(object? obj) {
            if (obj is null || GetType() != obj.GetType()) {
                return false;
            }

            var sectionInfo = (SectionBase) obj;
            return SectionName?.Equals(sectionInfo.SectionName, StringComparison.Ordinal) is true &&
                   Directives?.SequenceEqual(sectionInfo.Directives) is true;
        }

        /// <summary>
        /// The tuple hashes the section name and the number of directives, so equal sections hash alike.
        /// </summary>
        public override int GetHashCode()
            => Tuple.Create(SectionName, Directives?.Count).GetHashCode();
    }
}
