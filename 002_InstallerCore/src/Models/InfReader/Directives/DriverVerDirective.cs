using System;
using System.Globalization;
using System.Linq;

namespace Installer.Core.Models.InfReader.Directives
{
    /// <summary>
    /// Reads the DriverVer directive of the Version section: value 0 is the date (mm/dd/yyyy),
    /// value 1 the version number (w.x.y.z). Either may be missing.
    /// </summary>
    public class DriverVerDirective
    {
        private static readonly string[] DateFormats = { "M/d/yyyy", "M-d-yyyy" };

        private readonly DirectiveBase _directiveBase;

        public DriverVerDirective(DirectiveBase directiveBase)
        {
            this._directiveBase = directiveBase;
        }

        /// <summary>
        /// Null when the date is missing or not a valid mm/dd/yyyy date.
        /// </summary>
        public DateTime? VersionDate =>
            DateTime.TryParseExact(this._directiveBase?.Values?.ElementAtOrDefault(0)?.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                ? date
                : null;

        /// <summary>
        /// Null when the version is missing or not a valid version number.
        /// </summary>
        public System.Version? VersionNumber =>
            System.Version.TryParse(this._directiveBase?.Values?.ElementAtOrDefault(1)?.Trim(), out System.Version? version)
                ? version
                : null;
    }
}
