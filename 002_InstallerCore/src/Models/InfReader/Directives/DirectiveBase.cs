using System;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Models.InfReader.Directives
{
    /// <summary>
    /// One line of an INF section: the key before the equals sign and the comma-separated values
    /// after it. A line without a key has an empty key and all its fields as values.
    /// </summary>
    public class DirectiveBase
    {
        public DirectiveBase(string sectionName, string key, ICollection<string> values)
        {
            this.SectionName = sectionName;
            this.Key = key ?? string.Empty;
            this.Values = values ?? new List<string>();
        }

        public string SectionName { get; set; }

        public string Key { get; }

        public ICollection<string> Values { get; }

        /// <summary>
        /// The values joined with commas, as they stand in the INF line.
        /// </summary>
        public string ValuesInString => string.Join(",", this.Values);

        /// <summary>
        /// Equal when the section name, the key (ordinal) and the values in order are the same.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is DirectiveBase directive &&
                   string.Equals(this.SectionName, directive.SectionName, StringComparison.Ordinal) &&
                   string.Equals(this.Key, directive.Key, StringComparison.Ordinal) &&
                   this.Values.SequenceEqual(directive.Values);
        }

        public override int GetHashCode() => HashCode.Combine(this.SectionName, this.Key);
    }
}
