/*
 * Extension methods for arrays. ForEach visits every index tuple of an array of any rank by
 * stepping an ArrayTraverse, and TryGetElement reads an element of a one-dimensional array without
 * throwing when the index is out of range.
 */
using System;

namespace Installer.Core.Extensions
{
    public static class ArrayExtensions
    {
        public static void ForEach(this Array array, Action<Array, int[]> action)
        {
            // The early return matters because ArrayTraverse starts at all-zero indexes, which are
            // not valid when a dimension is empty.
            if (array == null || array.LongLength == 0) return;
            var walker = new ArrayTraverse(array);
            do
            {
                if (action != null)
                {
                    if (array != null)
                    {
                        action(array, walker.Position);
                    }
                }
            } while (walker.Step());
        }

        public static bool TryGetElement<T>(this T[] array, int index, out T element)
        {
            if (array == null)
            {
                element = default;
                return false;
            }

            if (index >= 0 && index < array.Length)
            {
                element = array[index];
                return true;
            }

            element = default;
            return false;
        }
    }
}
