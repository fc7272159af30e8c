/*
 * Walks every index tuple of a multidimensional array like an odometer, with dimension 0 changing
 * fastest.
 */
using System;

namespace Installer.Core.Extensions
{
    internal class ArrayTraverse
    {
        /// <summary>
        /// ForEach hands this same array to the action on every step, and each Step changes its
        /// contents.
        /// </summary>
        public int[] Position;
        private readonly int[] _maxIndexes;

        public ArrayTraverse(Array array)
        {
            _maxIndexes = new int[array.Rank];
            for (var i = 0; i < array.Rank; ++i)
            {
                _maxIndexes[i] = array.GetLength(i) - 1;
            }

            Position = new int[array.Rank];
        }

        /// <summary>
        /// Raises the lowest dimension that is still below its maximum and resets every lower one
        /// to 0. For a 2x3 array the order is [0,0],[1,0],[0,1],[1,1],[0,2],[1,2], and the call
        /// after [1,2] returns false.
        /// </summary>
        public bool Step()
        {
            for (var i = 0; i < Position.Length; ++i)
            {
                if (Position[i] < _maxIndexes[i])
                {
                    Position[i]++;
                    for (var j = 0; j < i; j++)
                    {
                        Position[j] = 0;
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
