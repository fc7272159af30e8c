/*
 * Gives lists a wrap-around step to the next index, for cycling through their elements.
 */
using System.Collections.Generic;
using System.Linq;

namespace Installer.Models.Extensions
{
	public static class CollectionExtensions
	{
		public static int GetNextElementIndex<TElement>(this IList<TElement> elementsList, int currentElementIndex)
		{
			// A null or empty list gives 0.
			if (elementsList == null || !elementsList.Any())
			{
				return 0;
			}

			// For a list of three, index 2 wraps to 0 and index 0 gives 1.
			return currentElementIndex == elementsList.Count - 1 ? 0 : currentElementIndex + 1;
		}
	}
}
