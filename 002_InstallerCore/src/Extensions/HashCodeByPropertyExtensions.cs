/*
 * Hashes an object from its public property values: reflection reads each value, and
 * GetListHashCode skips nulls, the default for object, then XORs the remaining hash codes starting
 * from 0.
 */
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Extensions
{
    public static class HashCodeByPropertyExtensions
    {
        public static int GetHashCodeOnProperties<T>(this T inspect)
        {
            return GetListHashCode(inspect.GetType().GetProperties().Select(o => o.GetValue(inspect)));
        }

        public static int GetListHashCode<T>(this IEnumerable<T> sequence)
        {
            if (sequence == null)
            {
                return 0;
            }

            // XOR ignores order and cancels equal codes: codes 5, 3, 5 fold to 0^5^3^5 = 3.
            return sequence.Where(item => !Equals(item, default(T))).Select(item => item.GetHashCode()).Aggregate(0, (total, nextCode) => total ^ nextCode);
        }
    }
}
