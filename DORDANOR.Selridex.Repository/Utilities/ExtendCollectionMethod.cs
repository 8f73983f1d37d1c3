/*
 * Key-based set difference: returns the items whose key matches no element of other, keeping their
 * order and duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORDANOR.Selridex.Repository.Utilities
{
    public static class ExtendCollectionMethod
    {
        public static IEnumerable<T> Except<T, TKey>(this IEnumerable<T> items, IEnumerable<T> other,
            Func<T, TKey> getKey)
        {
            // In this left outer join, unmatched items pair with default(T), so keys {1,2,3} minus
            // {2} yield 1 and 3.
            return from item in items
                join otherItem in other on getKey(item) equals getKey(otherItem) into tempItems
                from temp in tempItems.DefaultIfEmpty()
                where ReferenceEquals(null, temp) || temp.Equals(default(T))
                select item;
        }
    }
}
