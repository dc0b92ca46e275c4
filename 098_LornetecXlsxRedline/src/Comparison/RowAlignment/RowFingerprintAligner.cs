/*
 * Aligns worksheet rows by hashing each row's values in the comparable columns into a 64-bit
 * fingerprint and matching equal fingerprints through KeySequenceAligner. Rows with no usable
 * value get EmptyFingerprint and take no part in matching. A multiset overlap check first rejects
 * sheets whose non-empty fingerprints differ too much. Rows between matches are then paired by
 * position.
 */
using Aspose.Cells;
using Lornetec.Xlsx.Redline.Extensions;

namespace Lornetec.Xlsx.Redline.Comparison.RowAlignment
{
	internal static class RowFingerprintAligner
	{
		/// <summary>
		/// A real hash that comes out as 0 is remapped to 1, so a row with data is never taken for
		/// an empty one.
		/// </summary>
		private const long EmptyFingerprint = 0L;
		private const long NonEmptyDataFingerprint = 1L;
		/// <summary>
		/// For example, with 8 non-empty left and 10 non-empty right fingerprints and 7 matched,
		/// left misses 1 ≤ 2, but right misses 3 &gt; 2.5, so alignment is refused.
		/// </summary>
		private const double MaximumUnmatchedFraction = 0.25;

		public static bool TryAlignRows(
			Worksheet left,
			Worksheet right,
			IReadOnlyList<MaybePair> colAlignments,
			out IReadOnlyList<MaybePair> rowAlignments)
		{
			var ranges = ComparableColumns.Get(left, right, colAlignments);
			var leftIndices = ranges.Select(x => x.Left).ToArray();
			var rightIndices = ranges.Select(x => x.Right).ToArray();
			var leftKeys = ComputeFingerprints(left, leftIndices);
			var rightKeys = ComputeFingerprints(right, rightIndices);
			if (!HasConfidentFingerprintOverlap(leftKeys, rightKeys))
			{
				rowAlignments = Array.Empty<MaybePair>();
				return false;
			}

			return KeySequenceAligner.TryAlign(
				leftKeys,
				rightKeys,
				x => x == EmptyFingerprint,
				out rowAlignments,
				pairUnmatchedRows: true);
		}

		private static bool HasConfidentFingerprintOverlap(
			IReadOnlyList<long> leftKeys,
			IReadOnlyList<long> rightKeys)
		{
			var leftCounts = leftKeys
				.Where(fingerprint => fingerprint != EmptyFingerprint)
				.GroupBy(fingerprint => fingerprint)
				.ToDictionary(group => group.Key, group => group.Count());
			var leftNonEmpty = leftCounts.Values.Sum();
			var matched = 0;
			var rightNonEmpty = 0;

			foreach (var fingerprint in rightKeys.Where(fingerprint => fingerprint != EmptyFingerprint))
			{
				rightNonEmpty++;
				if (leftCounts.TryGetValue(fingerprint, out var count) && count > 0)
				{
					matched++;
					leftCounts[fingerprint] = count - 1;
				}
			}

			return leftNonEmpty - matched <= MaximumUnmatchedFraction * leftNonEmpty
				&& rightNonEmpty - matched <= MaximumUnmatchedFraction * rightNonEmpty;
		}

		private static long[] ComputeFingerprints(Worksheet source, IReadOnlyList<int> headerIndices)
		{
			return Enumerable.Range(0, source.Cells.MaxDataRow + 1)
				.Select(row => ComputeFingerprint(source, row, headerIndices))
				.ToArray();
		}

		private static long ComputeFingerprint(Worksheet source, int row, IReadOnlyList<int> columnIndices)
		{
			const ulong FnvPrime = 1099511628211UL;

			var hash = 14695981039346656037UL;
			var hasAlignableValue = false;

			foreach (var column in columnIndices)
			{
				// The multiply runs once per column, even for skipped cells, so position matters:
				// the same value in the first or second column gives different hashes.
				hash *= FnvPrime;
				var cell = source.Cells[row, column];
				if (cell.IsErrorValue || cell.Value == null)
					continue;

				// The type tag is mixed in ahead of the text, so values with the same text but
				// different tags hash differently; int and double share a tag, and any other value
				// type is skipped.
				ulong valueKey = cell.Value switch
				{
					string => 1,
					DateTime => 2,
					int or double => 3,
					bool => 4,
					_ => 0
				};

				if (valueKey == 0)
					continue;

				var value = cell.ToAlignableValue();
				if (value.Length == 0)
					continue;

				hasAlignableValue = true;
				hash = CombineForFingerprint(hash, valueKey, value);
			}

			if (!hasAlignableValue)
				return EmptyFingerprint;

			var fingerprint = (long)hash;
			return fingerprint != EmptyFingerprint
				? fingerprint
				: NonEmptyDataFingerprint;
		}

		/// <summary>
		/// Mixes in the type tag and then each UTF-16 character in FNV style, xor then multiply by
		/// the prime.
		/// </summary>
		private static ulong CombineForFingerprint(ulong hash, ulong @byte, string value)
		{
			hash = CombineForFingerprint(hash, @byte);
			foreach (var @char in value)
			{
				hash = CombineForFingerprint(hash, @char);
			}
			return hash;
		}

		private static ulong CombineForFingerprint(ulong hash, ulong @byte)
		{
			hash ^= @byte;
			return hash * 1099511628211UL;
		}
	}
}
