/*
 * Splits an ordered list of alignment pairs into groups. Leading pairs with a missing side are
 * yielded alone. After that, a group grows while each pair shares a left or right index with the
 * group's last pair. Pairs not lying strictly after that last pair are set aside as singletons,
 * and the first pair that does lie strictly after it starts the next group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Compare.Comparison.Alignment;

internal static class ConnectedComponents
{
	public static IEnumerable<List<AlignmentPair>> GroupByConnectedComponents(this IEnumerable<AlignmentPair> pairs)
	{
		var pairsArray = pairs.AsList();

		var index = 0;

		while (index < pairsArray.Count)
		{
			var (left, right) = pairsArray[index];

			if (left == null || right == null)
			{
				yield return new List<AlignmentPair>{pairsArray[index]};
				index++;
				continue;
			}

			break;
		}

		// Reached on empty input, or when every pair had a null side and was already yielded.
		if (index == pairsArray.Count)
		{
			yield break;
		}

		var groupStart = index;
		var groupEnd = index;
		var skippedIndices = new List<int>();

		while (++index < pairsArray.Count)
		{
			var actual = pairsArray[index];
			var groupEndPair = pairsArray[groupEnd];

			if (actual.IsAdjacentVerticallyTo(groupEndPair))
			{
				groupEnd = index;
				continue;
			}

			// Example: group end (2,3) and current (4,1) fails because 3 < 1 is false, so the pair
			// is set aside; a current pair of (3,4) would close the group instead.
			if (!groupEndPair.IsAdjacentHorizontallyTo(actual))
			{
				skippedIndices.Add(index);
				continue;
			}

			Assert.That(groupEnd >= groupStart, "groupEnd >= groupStart");
			// Set-aside indices that fall inside the group's range are removed here because they
			// are yielded on their own right after.
			yield return pairsArray.Skip(groupStart).Take(groupEnd - groupStart + 1).Where((_, i) => !skippedIndices.Contains(groupStart + i)).ToList();

			foreach (var skipped in skippedIndices)
			{
				yield return new List<AlignmentPair>{pairsArray[skipped]};
			}

			skippedIndices.Clear();
			groupEnd = groupStart = index;
		}

		yield return pairsArray.Skip(groupStart).Take(groupEnd - groupStart + 1).Where((_, i) => !skippedIndices.Contains(groupStart + i)).ToList();

		foreach (var skipped in skippedIndices)
		{
			yield return new List<AlignmentPair>{pairsArray[skipped]};
		}
	}

	private static bool IsAdjacentVerticallyTo(this AlignmentPair one, AlignmentPair two)
	{
		var (oneLeft, oneRight) = one;
		var (twoLeft, twoRight) = two;
		return (oneLeft.HasValue && oneLeft == twoLeft) || (oneRight.HasValue && oneRight == twoRight);
	}

	private static bool IsAdjacentHorizontallyTo(this AlignmentPair one, AlignmentPair two)
	{
		var (oneLeft, oneRight) = one;
		var (twoLeft, twoRight) = two;
		// A lifted comparison is false when either side is null, so a pair with a missing side
		// never closes a group.
		return oneLeft < twoLeft && oneRight < twoRight;
	}
}
