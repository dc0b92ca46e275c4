/*
 * Aligns two key sequences row by row. It takes anchor matches from PatienceDiff, fills the
 * stretches between anchors with in-order greedy matches, and sorts the combined matches. It then
 * turns them into left/right index pairs, either through ListAligner or by pairing leftover rows
 * by position. Keys for which isEmpty returns true never match.
 */
using Lornetec.CDiff;
using Lornetec.Utilities.NetStandard.Algorithms;

namespace Lornetec.Xlsx.Redline.Comparison.RowAlignment
{
	internal static class KeySequenceAligner
	{
		/// <summary>
		/// With fewer matches than this the sequences count as unrelated, so TryAlign returns false
		/// and an empty alignment rather than a guess.
		/// </summary>
		private const int MinimumConfidentMatchCount = 2;

		public static bool TryAlign<T>(
			IReadOnlyList<T> leftKeys,
			IReadOnlyList<T> rightKeys,
			Func<T, bool> isEmpty,
			out IReadOnlyList<MaybePair> rowAlignments,
			IEqualityComparer<T>? comparer = null,
			bool pairUnmatchedRows = false)
		{
			comparer ??= EqualityComparer<T>.Default;

			var matches = GetMatches(leftKeys, rightKeys, isEmpty, comparer);
			if (matches.Count < MinimumConfidentMatchCount)
			{
				rowAlignments = Array.Empty<MaybePair>();
				return false;
			}

			if (!pairUnmatchedRows)
			{
				var alignments = ListAligner.MatchesToAlignment(
					matches.Select(match => (match.Left, match.Right)),
					leftKeys.Count,
					rightKeys.Count);

				rowAlignments = alignments
					.Select(pair => new MaybePair(pair.Left, pair.Right))
					.ToList();
				return true;
			}

			rowAlignments = PairUnmatchedRows(matches, leftKeys.Count, rightKeys.Count);
			return true;
		}

		/// <summary>
		/// Emits, for each match, the gap of rows before it and then the match itself; the last
		/// AppendGap covers the rows after the final match up to both sequence ends.
		/// </summary>
		private static IReadOnlyList<MaybePair> PairUnmatchedRows(
			IReadOnlyList<PatienceMatch> matches,
			int leftCount,
			int rightCount)
		{
			var output = new List<MaybePair>();
			var leftIndex = 0;
			var rightIndex = 0;

			foreach (var match in matches)
			{
				AppendGap(output, leftIndex, match.Left, rightIndex, match.Right);
				output.Add(new MaybePair(match.Left, match.Right));

				leftIndex = match.Left + 1;
				rightIndex = match.Right + 1;
			}

			AppendGap(output, leftIndex, leftCount, rightIndex, rightCount);

			return output;
		}

		/// <summary>
		/// Pairs gap rows by position while both sides have rows, then emits the leftovers as
		/// one-sided pairs. For example, left rows 3 to 5 (leftEnd 6) against right rows 4 to 5
		/// (rightEnd 6) give (3,4), (4,5) and then (5, null).
		/// </summary>
		private static void AppendGap(
			ICollection<MaybePair> output,
			int leftIndex,
			int leftEnd,
			int rightIndex,
			int rightEnd)
		{
			while (leftIndex < leftEnd && rightIndex < rightEnd)
			{
				output.Add(new MaybePair(leftIndex++, rightIndex++));
			}

			while (leftIndex < leftEnd)
			{
				output.Add(new MaybePair(leftIndex++, null));
			}

			while (rightIndex < rightEnd)
			{
				output.Add(new MaybePair(null, rightIndex++));
			}
		}

		private static List<PatienceMatch> GetMatches<T>(
			IReadOnlyList<T> leftKeys,
			IReadOnlyList<T> rightKeys,
			Func<T, bool> isEmpty,
			IEqualityComparer<T> comparer)
		{
			var gaps = PatienceDiff
				.FindMatches(leftKeys, rightKeys, comparer, key => !isEmpty(key))
				.ToList();

			return FillUnambiguousGaps(
				leftKeys,
				rightKeys,
				gaps,
				isEmpty,
				comparer);
		}

		private static List<PatienceMatch> FillUnambiguousGaps<T>(
			IReadOnlyList<T> leftKeys,
			IReadOnlyList<T> rightKeys,
			IReadOnlyList<PatienceMatch> gaps,
			Func<T, bool> isEmpty,
			IEqualityComparer<T> comparer)
		{
			var output = new List<PatienceMatch>();
			var leftIndex = 0;
			var rightIndex = 0;

			foreach (var gap in gaps)
			{
				FillGap(
					leftKeys,
					leftIndex,
					gap.Left,
					rightKeys,
					rightIndex,
					gap.Right,
					output,
					isEmpty,
					comparer);

				output.Add(gap);
				leftIndex = gap.Left + 1;
				rightIndex = gap.Right + 1;
			}

			FillGap(
				leftKeys,
				leftIndex,
				leftKeys.Count,
				rightKeys,
				rightIndex,
				rightKeys.Count,
				output,
				isEmpty,
				comparer);

			return output
				.OrderBy(match => match.Left)
				.ThenBy(match => match.Right)
				.ToList();
		}

		/// <summary>
		/// Within one half-open gap, each left key takes the earliest unused right position with an
		/// equal key that lies after the previous match, so matches rise on both sides. For
		/// example, with right [A, B, A] and left [B, A], B takes right 1; A then drops right 0,
		/// which lies before that match, and takes right 2.
		/// </summary>
		private static void FillGap<T>(
			IReadOnlyList<T> leftKeys,
			int leftStart,
			int leftEnd,
			IReadOnlyList<T> rightKeys,
			int rightStart,
			int rightEnd,
			ICollection<PatienceMatch> output,
			Func<T, bool> isEmpty,
			IEqualityComparer<T> comparer)
		{
			if (leftStart >= leftEnd || rightStart >= rightEnd)
				return;

			var rightPositions = new Dictionary<T, Queue<int>>(comparer);
			for (var index = rightStart; index < rightEnd; index++)
			{
				var key = rightKeys[index];
				if (isEmpty(key))
					continue;

				if (!rightPositions.TryGetValue(key, out var queue))
				{
					queue = new Queue<int>();
					rightPositions.Add(key, queue);
				}

				queue.Enqueue(index);
			}

			var nextAfter = rightStart;
			for (var leftIndex = leftStart; leftIndex < leftEnd; leftIndex++)
			{
				var key = leftKeys[leftIndex];
				if (isEmpty(key))
					continue;

				if (!rightPositions.TryGetValue(key, out var queue))
					continue;

				// A position before nextAfter would cross an earlier match. The queue is shared by
				// every left row with this key, so such positions are dropped for good.
				while (queue.Count > 0 && queue.Peek() < nextAfter)
				{
					queue.Dequeue();
				}

				if (queue.Count == 0)
					continue;

				var rightIndex = queue.Dequeue();
				output.Add(new PatienceMatch(leftIndex, rightIndex));
				nextAfter = rightIndex + 1;
			}
		}
	}
}
