using System.Collections.Generic;
using Lornetec.ComparisonData.Reporting.Model;

namespace Lornetec.ComparisonData.Reporting.Rows
{
	/// <summary>
	/// Limits segment text and removes sub-operation segments that start at or after the limit.
	/// </summary>
	public static class TextSegmentLimitHelper
	{
		/// <summary>
		/// Applies a text limit to already-built segments. Segments are kept whole while they fit within
		/// the remaining budget; the first one that does not fit is truncated and all later ones are dropped.
		/// </summary>
		/// <param name="segments">Built segments (e.g. subOperation segments or change-method segments).</param>
		/// <param name="limit">Maximum total characters.</param>
		/// <returns>The limited segments; the input itself when it is empty.</returns>
		public static List<TextSegment> ApplyLimit(List<TextSegment> segments, int limit)
		{
			if (segments.Count == 0)
			{
				return segments;
			}

			return LimitSegments(segments, limit);
		}

		/// <summary>
		/// Keeps segments while they fit within the remaining budget. The first segment that does not fit
		/// is cut one character short of the remaining budget, at the last space or hyphen within it
		/// rather than mid-word; nothing after it is kept.
		/// </summary>
		private static List<TextSegment> LimitSegments(List<TextSegment> segments, int limit)
		{
			var result = new List<TextSegment>();
			var remaining = limit;
			foreach (var segment in segments)
			{
				// A segment that exactly fills the remaining budget is kept whole and leaves zero
				// remaining, which stops everything after it.
				if (remaining >= segment.Text.Length)
				{
					result.Add(segment);
					remaining -= segment.Text.Length;
				}
				else
				{
					if (remaining <= 0)
					{
						break;
					}

					var kept = segment.Clone();
					// One character is held back below the remaining budget; with remaining 1 this
					// asks for zero characters and keeps an empty segment.
					kept.Text = TruncateAtWhitespace(segment.Text, remaining - 1);
					result.Add(kept);
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Truncates a string to at most <paramref name="charCount"/> characters, cutting at the nearest
		/// preceding whitespace character rather than mid-word.
		/// </summary>
		private static string TruncateAtWhitespace(string text, int charCount)
		{
			if (text.Length == 0 || charCount == 0)
			{
				return string.Empty;
			}

			// Not reached from LimitSegments, which only truncates text longer than the budget.
			if (text.Length <= charCount)
			{
				return text;
			}

			var cutIndex = charCount;
			var safeCut = cutIndex;
			// The loop includes index charCount, so a break just past the budget still counts;
			// e.g. "ab cd" with 2 cuts at 2 and returns "ab".
			for (var i = 0; i <= cutIndex && i < text.Length; i++)
			{
				var c = text[i];
				if (c == ' ' || c == '-')
				{
					// Cutting at the break excludes it; with no break before the cut the text is
					// cut at charCount mid-word.
					safeCut = i;
				}
			}

			return text.Substring(0, safeCut);
		}
	}
}
