using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Utilities.NetStandard.Extensions
{
    /// <summary>
    /// Leftover from when this was .Net 35 - replaced most with c# equivalent
    /// </summary>
    public static partial class EnumerableExtensions
    {
		/// <summary>
		/// Splits the specified enumerable, creating a new partition each time the predicate is true.
		/// The results of the predicate call are never included in the partition - each call generates
		/// a new one (which initially will be an empty list).
		/// </summary>
		/// <typeparam name="T">The type of the element contained within the enumerable.</typeparam>
		/// <param name="enumerable">The enumerable to split.</param>
		/// <param name="predicate">The predicate.</param>
		public static IEnumerable<List<T>> SplitBySeparator<T>( this IEnumerable<T> enumerable, Func<T, bool> predicate )
		{
			List<T> currentList = new List<T>();
			foreach ( T t in enumerable )
			{
				if ( predicate( t ) )
				{
					// Consecutive separators yield empty lists, so items a,|,|,b give [a],[],[b].
					yield return currentList;
					// A fresh list is needed because the yielded one belongs to the caller from
					// here on. Reusing it would change partitions already returned.
					currentList = new List<T>();
				}
				else
				{
					currentList.Add( t );
				}
			}

			// Always yielded, even when empty, so an empty input still gives one empty partition.
			yield return currentList;
		}

		/// <summary>
		/// Causes the enumerable to be evaluated once, and returns it as an IList(T).
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="enumerable"></param>
		/// <returns></returns>
		public static IList<T> MailMerge<T>( this IEnumerable<T> enumerable )
		{
			// An existing IList is returned as the same instance, so changes made through the
			// result also reach the source.
			return enumerable as IList<T> ?? enumerable.ToList();
		}

		/// <summary>
		/// Splits the specified enumerable, creating a new partition each time the predicate is true.
		/// The item for which the predicate is true starts the new partition; the partition before it
		/// is returned even when it is empty. The last partition is returned only when it is not empty.
		/// </summary>
		/// <typeparam name="T">The type of the element contained within the enumerable.</typeparam>
		/// <param name="enumerable">The enumerable to split.</param>
		/// <param name="predicate">The predicate, taking in the <paramref name="enumerable" /> and the <see cref="int" /> of the position of the item in the enumeration.</param>
		public static IEnumerable<List<T>> SplitBySeparator<T>( this IEnumerable<T> enumerable, Func<T, int, bool> predicate )
		{
			List<T> currentList = new List<T>();
			int count = 0;
			foreach ( T t in enumerable )
			{
				if ( predicate( t, count ) )
				{
					// If the first item matches, an empty partition is yielded before it.
					yield return currentList;
					currentList = new List<T>();
				}

				currentList.Add( t );

				count++;
			}

			// Unlike the other overload, empty input yields no partitions at all.
			if ( currentList.Any() )
			{
				yield return currentList;
			}
		}

		/// <summary>
		/// Splits the enumerable by the key order.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="TKey"></typeparam>
		/// <param name="enumerable">The enumerable.</param>
		/// <param name="keySelector">The key selector.</param>
		/// <returns></returns>
		public static IEnumerable<List<T>> SplitByOrderedKeys<T, TKey>( this IEnumerable<T> enumerable, Func<T, TKey> keySelector )
		{
			var list = new List<T>();
			TKey lastKey = default( TKey );

			foreach ( var item in enumerable )
			{
				var key = keySelector( item );

				// The list.Any() check stops the default(TKey) starting key from producing an
				// empty first partition. Only adjacent keys are grouped, so keys 1,1,2,1 give
				// [a,b],[c],[d].
				if ( !Equals( lastKey, key ) && list.Any() )
				{
					yield return list;
					list = new List<T>();
				}
				lastKey = key;
				list.Add( item );
			}

			if ( list.Any() )
			{
				yield return list;
			}
		}

		/// <summary>
		/// Splits the enumerable by the key order.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="TKey"></typeparam>
		/// <param name="enumerable">The enumerable.</param>
		/// <param name="keySelector">The key selector.</param>
		/// <returns></returns>
		public static IEnumerable<List<T>> SplitByOrderedKeys<T, TKey>( this IEnumerable<T> enumerable, Func<T, int, TKey> keySelector )
		{
			var list = new List<T>();
			TKey lastKey = default( TKey );
			var index = 0;

			foreach ( var item in enumerable )
			{
				var key = keySelector( item, index );

				// Keys are compared with object.Equals, so value-type keys are boxed on each
				// comparison.
				if ( !Equals( lastKey, key ) && list.Any() )
				{
					yield return list;
					list = new List<T>();
				}
				lastKey = key;
				list.Add( item );
				index++;
			}

			if ( list.Any() )
			{
				yield return list;
			}
		}

		/// <summary>
		/// Splits the specified enumerable, hard-splitting the lists on long runs of like items.
		/// </summary>
		/// <typeparam name="T">The type of the element contained within the enumerable.</typeparam>
		/// <param name="enumerable">The enumerable to split.</param>
		/// <param name="predicate">The predicate.</param>
		public static IEnumerable<List<T>> SplitOnAlternatingRuns<T>( this IEnumerable<T> enumerable, Func<T, bool> predicate )
		{
			List<T> currentList = new List<T>();
			bool lastComparison = true;
			foreach ( T t in enumerable )
			{
				var thisComparison = predicate( t );

				// Splits whenever the predicate result flips. The true starting value only matters
				// when the list has items, so results T,T,F,T give [a,b],[c],[d].
				if ( lastComparison != thisComparison && currentList.Any() )
				{
					yield return currentList;
					currentList = new List<T>();
				}

				lastComparison = thisComparison;

				currentList.Add( t );
			}

			if ( currentList.Any() )
			{
				yield return currentList;
			}
		}

		/// <summary>
		/// Splits the specified enumerable, hard-splitting the lists on long runs of like items.
		/// </summary>
		/// <typeparam name="T">The type of the element contained within the enumerable.</typeparam>
		/// <param name="enumerable">The enumerable to split.</param>
		/// <param name="predicate">The predicate, taking in the item and the <see cref="int" /> of the position of the item in the enumeration.</param>
		public static IEnumerable<List<T>> SplitOnAlternatingRuns<T>( this IEnumerable<T> enumerable, Func<T, int, bool> predicate )
		{
			List<T> currentList = new List<T>();
			bool lastComparison = true;
			int index = 0;
			foreach ( T t in enumerable )
			{
				var thisComparison = predicate( t, index );

				if ( lastComparison != thisComparison && currentList.Any() )
				{
					yield return currentList;
					currentList = new List<T>();
				}

				lastComparison = thisComparison;

				currentList.Add( t );
				index++;
			}

			if ( currentList.Any() )
			{
				yield return currentList;
			}
		}

		/// <summary>
		/// Yields first, then whatever the enumerator has left from its current position. The
		/// enumerator is advanced lazily and is not disposed here, so the caller keeps ownership of
		/// it.
		/// </summary>
		public static IEnumerable<T> Merge<T>( this T first, IEnumerator<T> remainingEnumerator )
		{
			yield return first;
			while ( remainingEnumerator.MoveNext() )
			{
				yield return remainingEnumerator.Current;
			}
		}

		/// <summary>
		/// Zips the specified enumerable producing <see cref="ValueTuple"/>s (the first tuple item would be from the source
		/// sequence (source) and the second tuple item would be from the passed in <paramref name="second"/> sequence.
		/// </summary>
		/// <typeparam name="T1">The type of the source items.</typeparam>
		/// <typeparam name="T2">The type of the destination items.</typeparam>
		/// <param name="source">The source enumerable.</param>
		/// <param name="second">The destination enumerable.</param>
		public static IEnumerable<ValueTuple<T1, T2>> Zip<T1, T2>( this IEnumerable<T1> source, IEnumerable<T2> second )
		{
			using ( var fromEnumerator = source.GetEnumerator() )
			using ( var toEnumerator = second.GetEnumerator() )
			{
				var fromHasMove = fromEnumerator.MoveNext();
				var toHasMove = toEnumerator.MoveNext();

				while ( fromHasMove && toHasMove )
				{
					yield return ( fromEnumerator.Current, toEnumerator.Current );

					fromHasMove = fromEnumerator.MoveNext();
					toHasMove = toEnumerator.MoveNext();
				}

				// Unlike Enumerable.Zip, the result runs to the longer sequence and pads the
				// missing side with default. For example, [1,2,3] with ["a"] gives
				// (1,"a"),(2,null),(3,null).
				while ( fromHasMove )
				{
					yield return ( fromEnumerator.Current, default( T2 ) );
					fromHasMove = fromEnumerator.MoveNext();
				}

				while ( toHasMove )
				{
					yield return ( default( T1 ), toEnumerator.Current );
					toHasMove = toEnumerator.MoveNext();
				}
			}
		}
	}
}
