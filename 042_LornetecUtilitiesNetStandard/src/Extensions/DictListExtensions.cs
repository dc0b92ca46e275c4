/*
 * Turns a sequence into a DictList, enumerating it once and appending one entry per element in
 * source order through AddToEnd. One overload projects both key and value; the other keys each
 * element and stores the element itself.
 */
using System;
using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.DataStructures;

namespace Lornetec.Utilities.NetStandard.Extensions
{
    public static class DictListExtensions
    {
        public static DictList<TKey, TValue> ToDictList<TSource, TKey, TValue>(
            this IEnumerable<TSource> elements,
            Func<TSource, TKey> keySelector,
            Func<TSource, TValue> valueSelector)
        {
            var returnList = new DictList<TKey, TValue>();
            foreach (var element in elements)
            {
                // Arguments are evaluated left to right, so keySelector runs before valueSelector
                // for each element.
                returnList.AddToEnd(keySelector(element), valueSelector(element));
            }

            return returnList;
        }
        
        public static DictList<TKey, TSource> ToDictList<TKey, TSource>(
            this IEnumerable<TSource> elements,
            Func<TSource, TKey> keySelector)
        {
            var returnList = new DictList<TKey, TSource>();
            foreach (var element in elements)
            {
                // The element itself is stored as the value, unchanged.
                returnList.AddToEnd(keySelector(element), element);
            }

            return returnList;
        }
    }
}
