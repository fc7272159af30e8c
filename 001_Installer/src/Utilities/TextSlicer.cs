using System;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Utilities
{
    public static class TextSlicer
    {
        /// <summary>
        /// <para>
        /// Slices given text under given locations provided by the 'slicingPositions' payload collection.
        /// </para>
        /// </summary>
        /// <param name="textToSlice">A text to slice on multiple pieces.</param>
        /// <param name="slicingPositions">A collection of positions which be used as slicers.</param>
        public static IList<string> SliceAtGivenIndexes(string textToSlice, IList<int> slicingPositions)
        {
            // Null or empty text gives an empty list, not a single empty piece. A null
            // slicingPositions throws.
            List<string> slicedText = new List<string>();
            if (String.IsNullOrEmpty(textToSlice))
            {
                return slicedText;
            }

            // Filter out the wrong values.
            slicingPositions = slicingPositions.Where(position => position > 0 && position < textToSlice.Length).ToList();
            // Positions of 0 or at/after Length are dropped. If none remain, the whole text comes
            // back as one piece.
            if (!slicingPositions.Any())
            {
                return new List<string>() { textToSlice };
            }

            var lastSplitPosition = 0;
            // Positions must be ascending; a smaller one after a larger one makes Substring throw
            // on negative length. Duplicates yield empty pieces. Example: "abcdef" with {2,4,0,9}
            // keeps {2,4} and gives "ab", "cd", "ef".
            foreach (var position in slicingPositions)
            {
                var newElement = textToSlice.Substring(lastSplitPosition, position - lastSplitPosition);
                slicedText.Add(newElement);
                lastSplitPosition = position;
            }

            // Check whether there are some unsliced characters left.
            var lastTextUpperBound = textToSlice.Length - 1;
            // Kept positions are below Length, so a non-empty tail always remains here.
            if (lastSplitPosition <= lastTextUpperBound)
            {
                var remainingChars = textToSlice.Substring(lastSplitPosition);
                slicedText.Add(remainingChars);
            }

            return slicedText;
        }
    }
}
