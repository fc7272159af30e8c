using System.Linq;

namespace Installer.Core.Models.InfReader.Sections.Models
{
    /// <summary>
    /// The target OS decoration of a models section:
    /// NT[Architecture][.[OSMajorVersion][.[OSMinorVersion][.[ProductType][.[SuiteMask][.[BuildNumber]]]]]],
    /// e.g. <c>NTamd64.10.0...16299</c>. A part not written is null or empty.
    /// </summary>
    public class TargetOSVersion
    {
        public TargetOSVersion(string decoration)
        {
            var parts = decoration?.Trim().Split('.') ?? new string[0];

            OSMajorVersion = parts.ElementAtOrDefault(1);
            OSMinorVersion = parts.ElementAtOrDefault(2);
            BuildNumber = parts.ElementAtOrDefault(5);
        }

        public string? OSMajorVersion { get; }

        public string? OSMinorVersion { get; }

        public string? BuildNumber { get; }
    }
}
