using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Utilities.NetStandard.Extensions
{
    /// <summary>
    /// Lookup, copy, merge and query-string helpers. The methods that return a new dictionary build
    /// it with the default key comparer, not the comparer of the source.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        ///     Get value by specified key, or return <code>defaultValue</code> if key not found.
        /// </summary>
        public static TDefaultValue ValueOrDefault<TKey, TDefaultValue, TValue>(
            this IDictionary<TKey, TValue> dictionary, TKey key, TDefaultValue defaultValue)
            where TValue : TDefaultValue
        {
            // Testing for a null key first returns the default instead of letting
            // Dictionary.TryGetValue throw ArgumentNullException. A null dictionary still throws
            // NullReferenceException.
            if (key is null || !dictionary.TryGetValue(key, out var value))
            {
                return defaultValue;
            }

            return value;
        }

        /// <summary>
        ///     Get value by specified key, or return default value of <code>TValue</code> if key not found.
        /// </summary>
        public static TValue ValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            if (key is null || !dictionary.TryGetValue(key, out var value))
            {
                return default;
            }

            return value;
        }
        
        /// <summary>
        ///     Get value by specified key, or return <code>null</code> if key not found.
        /// </summary>
        public static TValue? GetValueOrNull<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
            where TValue : struct
        {
            if (key is null || !dictionary.TryGetValue(key, out var value))
            {
                return null;
            }

            return value;
        }

        /// <summary>
        ///     Adds collection of <code>KeyValuePair</code> items to <code>IDictionary</code>.
        /// </summary>
        public static void AddRange<TKey, TValue>(
            this IDictionary<TKey, TValue> dictionary,
            IEnumerable<KeyValuePair<TKey, TValue>> keyValuePairs)
        {
            // Pairs are added one by one with no rollback. With a Dictionary, a key that already
            // exists throws ArgumentException, and the pairs before it stay added.
            foreach (var keyValuePair in keyValuePairs)
            {
                dictionary.Add(keyValuePair);
            }
        }

        /// <summary>
        ///     Adds collection of items to dictionary using specified keySelector and valueSelector.
        /// </summary>
        /// <param name="items">Collection of items to be added.</param>
        /// <param name="keySelector">Function to select a key from a single item.</param>
        /// <param name="valueSelector">Function to select a value from a single item.</param>
        public static void AddRange<TKey, TValue, TItem>(
            this IDictionary<TKey, TValue> dictionary,
            IEnumerable<TItem> items,
            Func<TItem, TKey> keySelector,
            Func<TItem, TValue> valueSelector)
        {
            foreach (var item in items)
            {
                // The key selector runs before the value selector for each item. A repeated key
                // fails the same way as in the pair overload.
                dictionary.Add(keySelector(item), valueSelector(item));
            }
        }

        /// <summary>
        ///     Returns shallow copy of the dictionary.
        /// </summary>
        /// <param name="dictionary">The original dictionary.</param>
        /// <returns>The shallow copy of the original dictionary.</returns>
        public static Dictionary<TKey, TValue> Copy<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            // The values are shared, not cloned. The copy uses the default comparer, so a
            // case-insensitive source becomes case-sensitive.
            return new Dictionary<TKey, TValue>(dictionary);
        }

        /// <summary>
        ///     Given a dictionary of <code>T1 : T2</code> where <code>T2 : class</code>,
        ///     return a dictionary where any key with a value equal to null has been removed.
        /// </summary>
        public static Dictionary<TKey, TValue> WithoutNullValues<TKey, TValue>(
            this IDictionary<TKey,TValue> dictionary) 
            where TValue : class =>
            dictionary.AsEnumerable().AssertNotNull()
                .Where(kvp => kvp.Value is not null)
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        /// <summary>
        ///     Given two dictionaries that have the same key and value type, where the value
        ///     type conforms to those types, this will return a dictionary with all key/value
        ///     pairs in both dictionaries.
        /// </summary>
        /// <param name="thisDict">Dictionary with target keys &amp; types.</param>
        /// <param name="other">Other dictionary, possibly with conflicting keys.</param>
        /// <param name="otherOverwrites">
        ///     Determines which source value will be used in the resulting dict/
        ///     Conflicting keys resolved by <paramref name="otherOverwrites"/>.
        ///     Defaults to <c>true</c>, meaning the <paramref name="other"/> dictionary
        ///     value will be used should both dictionaries possess the same key.
        /// </param>
        /// <typeparam name="TKey">Shared first type.</typeparam>
        /// <typeparam name="TValue">Shared second type.</typeparam>
        /// <typeparam name="TVal2">Conformable type of the second dictionary.</typeparam>
        /// <returns>Dictionary with key/value pairs.</returns>
        public static Dictionary<TKey, TValue> Merge<TKey, TValue, TVal2>(
            this IDictionary<TKey, TValue> thisDict,
            IDictionary<TKey, TVal2> other,
            bool otherOverwrites = true)
            where TVal2 : TValue
        {
            // A null thisDict is treated as empty. Neither input is modified, because the result
            // is always a new dictionary.
            var returnValue = thisDict?.ToDictionary(kvp => kvp.Key, kvp => kvp.Value) 
                              ?? new Dictionary<TKey, TValue>();
            if (other is null)
            {
                return returnValue;
            }
            
            foreach (var (key, value) in other)
            {
                // Keys that exist only in other are always added. For example, {a:1} merged with
                // {a:2, b:3} gives {a:2, b:3}, or {a:1, b:3} when otherOverwrites is false.
                if (returnValue.ContainsKey(key) && !otherOverwrites)
                {
                    continue;
                }

                returnValue[key] = other[key];
            }

            return returnValue;
        }

        /// <summary>
        /// Writes into target itself and returns it. A new dictionary is created only when target
        /// is null. If a key repeats, the later tuple wins, and a null source array throws.
        /// </summary>
        public static IDictionary<TKey, TValue> With<TKey, TValue, TVal2>(this IDictionary<TKey, TValue> target, params (TKey, TVal2)[] source) where TVal2 : TValue
        {
            var result = target ?? new Dictionary<TKey, TValue>();
            foreach (var item in source)
            {
                result[item.Item1]= item.Item2;
            }
            return result;
        }

        /// <summary>
        /// Mutates and returns target, unless target is null. Values from source replace existing
        /// ones, and a null source throws.
        /// </summary>
        public static IDictionary<TKey, TValue> With<TKey, TValue>(this IDictionary<TKey, TValue> target, IDictionary<TKey, TValue> source)
        {
            var result = target ?? new Dictionary<TKey, TValue>();
            foreach (var item in source)
            {
                result[item.Key] = item.Value;
            }
            return result;
        }

        /// <summary>
        /// Allows the foreach (var (key, value)) pattern used in Merge on KeyValuePair under
        /// netstandard2.0.
        /// </summary>
        public static void Deconstruct<T1, T2>(
            this KeyValuePair<T1, T2> tuple, 
            out T1 key,
            out T2 value) 
        {
            key = tuple.Key;
            value = tuple.Value;
        }
        
        // Python requests encodes + included in the (key,value) pairs in the request uri to something other than the UTF-8
        // code representation of +, which is %2B.
        // By using EscapeDataString twice, '+' is converted into '%252B' (twice), which allows the server to convert the
        // query string back into the correct format.
        static string EscapeString(string target) => Uri.EscapeDataString(Uri.EscapeDataString(target));

        /// <summary>
        /// Keys are escaped once and values twice. For example, "a+b" as a key becomes "a%2Bb", and
        /// as a value it becomes "a%252Bb". Null keys and values become empty, an empty query gives
        /// "", and no leading '?' is added.
        /// </summary>
        public static string ToHttpQueryString(this IEnumerable<KeyValuePair<string,string>> query) => 
            string.Join(
                "&",
                query.Select(kv =>
                {
                    var key = Uri.EscapeDataString(kv.Key ?? String.Empty);
                    var value = EscapeString(kv.Value ?? String.Empty);
                    return key + '=' + value;
                }));
    }
}
