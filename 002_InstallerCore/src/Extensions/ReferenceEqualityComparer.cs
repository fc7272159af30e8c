/*
 * Compares objects by identity, because == on object-typed operands tests references, so distinct
 * instances with equal values count as different.
 */
using System.Collections.Generic;

namespace Installer.Core.Extensions
{
    public class ReferenceEqualityComparer : EqualityComparer<object>
    {
        public override bool Equals(object x, object y)
        {
            return x == y;
        }

        public override int GetHashCode(object obj)
        {
            // Null hashes to 0.
            if (obj == null)
            {
                return 0;
            }

            return obj.GetHashCode();
        }
    }
}
