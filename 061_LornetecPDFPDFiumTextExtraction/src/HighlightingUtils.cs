using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction
{
	public static class HighlightingUtils
	{
		public static ParagraphBucket AdjustLineHeightsToFillingVerticalGaps(ParagraphBucket paragraphBucket)
		{
			// Pairs each line's Top with its Bottom. A single line is returned unchanged.
			var topsAndBottomsZipped = EnumerableExtensions.Zip(paragraphBucket.Tops, paragraphBucket.Bottoms).ToArray();

			if (topsAndBottomsZipped.Length == 1)
			{
				return paragraphBucket; // Nothing to do here because only 1 line with top and bottom already exists.
			}

			var gaps = ResolveGaps(topsAndBottomsZipped);
			var (newTops, newBottoms) = AdjustTopsAndBottoms(topsAndBottomsZipped, gaps).Unzip();
			
			return new ParagraphBucket(paragraphBucket.LineBuckets, newTops, newBottoms, paragraphBucket.Bounds);
		}

		/// <summary>
		/// A gap above 0.75 of the smaller line height becomes null, so no stretching happens
		/// there. With heights 10 and 12, a gap of 7 is kept and a gap of 8 gives null.
		/// </summary>
		public static float?[] ResolveGaps((float Top, float Bottom)[] input) => input
			.SelectWithPrevious((prev, next) =>
			{
				var gap = next.Top - prev.Bottom;
				var prevLineHeight = prev.Bottom - prev.Top;
				var nextLineHeight = next.Bottom - next.Top;
				
				const double maximalAllowedGapMultiplicand = 0.75;
				var maxLineHeight = Math.Min(prevLineHeight, nextLineHeight);

				return gap > maximalAllowedGapMultiplicand * maxLineHeight /* Vertical distance too big. */
					? (float?) null
					: gap /* May be negative, indicating line-overlap. */;
			})
			.ToArray();

		/// <summary>
		/// Gap idx - 1 lies above line idx and gap idx lies below it. Each line takes half of each
		/// known gap, so a gap of 4 moves the lower Bottom and the upper Top by 2 each. Negative
		/// gaps shrink the lines instead.
		/// </summary>
		public static IEnumerable<(float Top, float Bottom)> AdjustTopsAndBottoms(
			IEnumerable<(float Top, float Bottom)> input, IReadOnlyList<float?> gaps
		) => input
			.SelectWithIndex()
			.Select(pair =>
			{
				var ((top, bottom), idx) = pair;

				// We need to get the previous gaps and the next gaps with respect to current line.
				var prevGap = idx <= 0 ? (float?) null : gaps[idx - 1];
				var nextGap = idx >= gaps.Count ? (float?) null : gaps[idx];

				// No previous nor next gap.
				if (prevGap == null && nextGap == null)
				{
					return MakeSureTopIsNotBiggerThanBottom((top, bottom));
				}
				
				// Let's add 1/2 of previous gap to it's `Top` and 1/2 of next gap to it's `Bottom` (only if exists).
				var newTop = top - (0.5f * prevGap ?? 0);
				var newBottom = bottom + (0.5f * nextGap ?? 0);

				// Fallback to initial Top/Bottom values.
				if (newTop > newBottom)
				{
					return MakeSureTopIsNotBiggerThanBottom((top, bottom));
				}

				return (Top: newTop, Bottom: newBottom);
			});

		/// <summary>
		/// Swaps Top and Bottom when Top is larger, so a returned line never has its Top above its
		/// Bottom.
		/// </summary>
		private static (float Top, float Bottom) MakeSureTopIsNotBiggerThanBottom((float Top, float Bottom) topAndBottom) =>
			topAndBottom.Top > topAndBottom.Bottom
				? (topAndBottom.Bottom, topAndBottom.Top)
				: topAndBottom;
	}
}
