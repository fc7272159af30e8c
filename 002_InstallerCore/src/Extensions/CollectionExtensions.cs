/*
 * Filters a collection asynchronously in two ways. One runs a synchronous predicate for every item
 * in parallel on the thread pool; the other awaits an asynchronous predicate for one item at a
 * time. Both skip null items and return an empty list for a null collection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Core.Extensions
{
    public static class CollectionExtensions
    {
        public static async Task<ICollection<T>> FilterListAsync<T>(this ICollection<T> mainList,
            Func<T, bool> filterCondition)
        {
            if (mainList == null) return new List<T>();

            // A concurrent bag is used because thread-pool tasks add items at the same time, so
            // the result order need not match the input order.
            var filteredBag = new ConcurrentBag<T>();
            await Task.WhenAll(mainList.Select(async item =>
            {
                if (item != null && await Task.Run(() => filterCondition(item)).ConfigureAwait(false)) filteredBag.Add(item);
            })).ConfigureAwait(false);

            return filteredBag.ToList();
        }

        public static async Task<ICollection<T>> FilterListAsync<T>(this ICollection<T> mainList,
            Func<T, Task<bool>> filterConditionAsync)
        {
            if (mainList == null || filterConditionAsync == null) return new List<T>();

            // Items are awaited one after another, so the input order is kept.
            var filteredList = new List<T>();
            foreach (var item in mainList)
                if (item != null && await filterConditionAsync(item).ConfigureAwait(false))
                    filteredList.Add(item);

            return filteredList;
        }
    }
}
