/*
 * Finds characters that likely act as bullet points at the start of lines and flags them as
 * incorrect without changing any line's text order. GroupByLeadingCharacterPosition groups lines
 * by the horizontal position of their first non-whitespace character.
 * MarkBulletPointWithConfidence then counts, within each group, the lines that share the same
 * leading code point and lowercased font, and CalculateBulletPointConfidence scores each line.
 * RewriteLineBucketsWithBrokenCharacters rebuilds each line scoring 3 or more with that leading
 * character flagged. Rewrite places each rebuilt line into a copy of the input by its original
 * index, and only if its character sequence still matches the original.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Lornetec.PDF.Common;
using Lornetec.PDF.PDFium;
using static Lornetec.PDF.PDFium.PDFiumDocument;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.Utilities.NetStandard.Chars;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction
{
	/// <summary>
	/// Avoids line TextCharacter rewrites from changing order of line buckets.
	/// </summary>
	public class LineBucketsRewriter
	{
		private readonly ComparisonContext _comparisonContext;

		public LineBucketsRewriter(ComparisonContext comparisonContext) => _comparisonContext = comparisonContext;

		public IEnumerable<LineBucket> Rewrite(IEnumerable<LineBucket> lineBuckets)
		{
			// When bullet detection is off, the input sequence is returned as is, without being
			// copied or enumerated.
			if (!_comparisonContext.AlgoConfig.DetectBulletPoints)
			{
				return lineBuckets;
			}

			// The copy lets rewritten lines be placed by position; the reported indexes count
			// every input line, including lines skipped during grouping.
			var result = lineBuckets.ToList();

			// Rewrites LineBucket to NL to avoid bullet point runs. However, this should leave the
			// line bucket order unchanged. In case it didn't, fall back to the original line bucket.
			foreach (var (index, rewritten) in RewriteLineBucketsWithBrokenCharacters(lineBuckets))
			{
				// Only Character values are compared, so the Incorrect flag added by the rewrite
				// does not count as a difference; a match means that only the flags changed.
				char[] originalCharactersOrder = result[index].TextCharacters().Select(tc => tc.Character).ToArray();
				char[] rewrittenCharactersOrder = rewritten.TextCharacters().Select(tc => tc.Character).ToArray();

				if (originalCharactersOrder.SequenceEqual(rewrittenCharactersOrder))
				{
					result[index] = rewritten;
				}
				else
				{
					// On a mismatch the original line stays in the result and the assertion
					// reports it.
					Assert.That(false, "LineBucketRewriter changes order of line buckets");
				}
			}

			return result;
		}

		/// <summary>
		/// Because of the Conditional attribute, calls and their string concatenation are compiled
		/// away unless DEBUG_BULLET_POINTS is defined.
		/// </summary>
		[Conditional("DEBUG_BULLET_POINTS")]
		private static void TraceLineBucket(string text) => Trace.WriteLine(UnicodeTools.EscapeInvalidUnicode(text));

		private static IEnumerable<List<(LineBucket lineBucket, int index)>> GroupByLeadingCharacterPosition(IEnumerable<LineBucket> pageLineBuckets)
		{
			// Keys are horizontal intervals. A line joins the first existing interval that
			// contains the center of its leading character. Each interval stays as wide as it was
			// when the line that created it was added.
			var result = new Dictionary<(double start, double end), List<(LineBucket lineBucket, int index)>>();

			// The counter starts at -1 so the first line gets index 0. It also increments for
			// lines with no non-whitespace character, so indexes stay aligned with the input.
			int counter = -1;
			foreach (var lineBucket in pageLineBuckets)
			{
				counter++;
				var firstNonWhiteSpaceCharacter = lineBucket.FirstNonWhiteSpaceTextCharacter();

				if (firstNonWhiteSpaceCharacter is { } character)
				{
					var rectangle = character.Rectangle;

					var center = (rectangle.Left + rectangle.Right) / 2;

					bool found = false;

					foreach (var key in result.Keys)
					{
						var (start, end) = key;
						if (start <= center && center <= end)
						{
							result[key].Add((lineBucket, counter));
							found = true;
							break;
						}
					}

					if (!found)
					{
						// Example: a character from Left 100 to Right 106 has center 103 and
						// half-width 3, giving the interval [100, 106]. A 1-unit-wide character
						// uses the minimum half-width of 2, giving [center-2, center+2].
						double halfWidth = Math.Max(rectangle.Width / 2d, 2d);
						result[(center - halfWidth, center + halfWidth)] = new List<(LineBucket lineBucket, int index)> { (lineBucket, counter) };
					}
				}
			}

			return result.Values;
		}

		private static bool LineBucketStartsWithSpanningSpace(LineBucket lineBucket)
		{
			var characters = lineBucket.WhiteSpaceTrimmedTextCharacters().ToArray();

			var first_non_ws_codepoint = lineBucket.FirstNonWhiteSpaceCodePoint();

			// Returns false when there is no leading code point or when no character follows it.
			if (first_non_ws_codepoint is null || characters.Length <= first_non_ws_codepoint.Length)
			{
				return false;
			}

			var bullet_point_char = characters[first_non_ws_codepoint.Length];

			// Bullet point is also a space.
			if (characters[first_non_ws_codepoint.Length].IsWhitespace())
			{
				return true;
			}

			// Characters expose Rectangle.Width, but it's not reliable for spaces.
			var a_rect = characters[0].Rectangle;
			var first_non_ws_char_width = a_rect.Right - a_rect.Left;

			var b_rect = bullet_point_char.Rectangle;
			var bullet_point_char_width = b_rect.Right - b_rect.Left;

			const double TYPICAL_SPACING_FRACTION = 0.75;
			return (b_rect.Left - a_rect.Right) > ((TYPICAL_SPACING_FRACTION * (first_non_ws_char_width + bullet_point_char_width)) / 2);
		}

		private static bool LineBucketBulletPointMatchesFollowingCharacter(LineBucket lineBucket)
		{
			var leadingCodePoint = lineBucket.FirstNonWhiteSpaceCodePoint();

			if (leadingCodePoint.IsNullOrEmpty())
			{
				return false;
			}

			var textCharacters = lineBucket.WhiteSpaceTrimmedTextCharacters().ToArray();

			// Returns true only if no character after the leading code point uses the first
			// character's font, which includes the case where nothing follows.
			var possibleBulletPointFontName = textCharacters.First().FontSettings.FontName;
			var followingFontNames = textCharacters.Skip(leadingCodePoint.Length).Select(t => t.FontSettings.FontName);

			foreach (string fontName in followingFontNames)
			{
				if (fontName == possibleBulletPointFontName)
				{
					return false;
				}
			}

			return true;
		}


		private static bool LineBucketStartsWithDoubleAsterisks(LineBucket lineBucket)
		{
			var leadingTextCharacters = lineBucket.WhiteSpaceTrimmedTextCharacters().Take(2).ToArray();

			if (leadingTextCharacters.Length < 2)
			{
				return false;
			}

			// Returns true only when both of the first two trimmed characters are in
			// CharCode.Asterisks.
			if (CharCode.Asterisks.Contains(leadingTextCharacters[0].Character.ToString()))
			{
				return CharCode.Asterisks.Contains(leadingTextCharacters[1].Character.ToString());
			}

			return false;
		}


		private static Tuple<string, string> GroupLineBucket(LineBucket lineBucket)
		{
			var firstCharacterOrNull = lineBucket.FirstNonWhiteSpaceTextCharacter();

			// A missing font or code point becomes an empty string, so such lines still get a
			// usable dictionary key.
			var fontName = firstCharacterOrNull?.FontSettings.FontName?.ToLower(System.Globalization.CultureInfo.CurrentCulture) ?? "";
			var codePoint = lineBucket.FirstNonWhiteSpaceCodePoint() ?? "";

			return new(codePoint, fontName);
		}


		/// <summary>
		/// Determines items that should be rewritten (Skip of bullet point codepoints) together with their confidence.
		/// </summary>
		private static IEnumerable<(LineBucket lineBucket, int index, double confidence)> MarkBulletPointWithConfidence(IEnumerable<LineBucket> pageLineBuckets)
		{
			foreach (var lineBucketGroup in GroupByLeadingCharacterPosition(pageLineBuckets))
			{
				// The first pass counts lines per key and the second pass reads that count as
				// similarity. Each line's score depends on the final count for its whole group.
				var countedGroup = new Dictionary<Tuple<string, string>, int>();
				foreach (var (lineBucket, _) in lineBucketGroup)
				{
					var fontAndCodePoint = GroupLineBucket(lineBucket);
					if (countedGroup.ContainsKey(fontAndCodePoint))
					{
						countedGroup[fontAndCodePoint] += 1;
					}
					else
					{
						countedGroup[fontAndCodePoint] = 1;
					}
				}

				foreach (var (lineBucket, index) in lineBucketGroup)
				{
					var fontAndCodePoint = GroupLineBucket(lineBucket);
					var (firstCodePoint, fontName) = fontAndCodePoint;
					var similarity = countedGroup[fontAndCodePoint];

					var bulletPointConfidence = CalculateBulletPointConfidence(lineBucket, firstCodePoint, fontName, similarity);
					yield return new(lineBucket, index, bulletPointConfidence);
				}
			}
		}

		/// <summary>
		/// Scores a line. Example: a code point in BulletPointCodes with similarity 4 and a
		/// non-bullet font gives 3 + log2(4) = 5. A multi-character line with a spanning space and
		/// non-matching following text then adds 2 + 2, for 9.
		/// </summary>
		private static double CalculateBulletPointConfidence(LineBucket lineBucket, string firstCodePoint, string fontName, int similarity)
		{
			double bulletPointConfidence = 0;

			bool isContextDependentCodePoint = CharCode.IsContextDependentCodePoint(firstCodePoint);
			bool isDisambiguationDash = CharCode.LatinBulletPointExceptions.Contains(firstCodePoint)
										|| CharCode.Dashes.Contains(firstCodePoint)
										|| CharCode.Asterisks.Contains(firstCodePoint);

			if (isContextDependentCodePoint && !isDisambiguationDash && !CharCode.BulletPointFonts.Contains(fontName))
			{
				return 0;
			}

			if (CharCode.Ballots.Contains(firstCodePoint))
			{
				return 0;
			}

			if (CharCode.BulletPointCodes.Contains(firstCodePoint))
			{
				bulletPointConfidence += 3;
			}
			else if (CharCode.Dashes.Contains(firstCodePoint))
			{
				bulletPointConfidence++;
			}
			else if (CharCode.Asterisks.Contains(firstCodePoint))
			{
				if (LineBucketStartsWithDoubleAsterisks(lineBucket))
				{
					return 0;
				}
				bulletPointConfidence++;
			}
			else if (similarity == 1)
			{
				if (CharCode.LatinBulletPointExceptions.Contains(firstCodePoint))
				{
					// Single doesn't indicate as significantly here as list of multiple characters, but it should still indicate
					// that it might be a significant break.
					bulletPointConfidence -= 1;
				}
				else
				{
					bulletPointConfidence -= 2;
				}
			}

			// Give long lists preference over shorter ones.
			double presenceIndicator = Math.Min(2.5, Math.Log(similarity, 2));

			bulletPointConfidence += presenceIndicator;

			if (CharCode.BulletPointFonts.Contains(fontName))
			{
				bulletPointConfidence += 2;
			}

			bool singleCharacter = lineBucket.WhiteSpaceTrimmedTextCharacters().Count() == 1;
			if (singleCharacter)
			{
				bulletPointConfidence += 1;
			}

			// We want to confirm the characters so short dashes are not handled as bullet points.
			// That's why we also heavily prefer (+2) those that have a significant space span (~indentation).
			bool hasSpanningSpace = LineBucketStartsWithSpanningSpace(lineBucket);

			if (hasSpanningSpace)
			{
				bulletPointConfidence += 2;
			}
			else if (singleCharacter)
			{
				hasSpanningSpace = true;
			}

			bool hasNonMatchingTextAfter = LineBucketBulletPointMatchesFollowingCharacter(lineBucket);

			if (hasNonMatchingTextAfter)
			{
				// If no following character shares the leading character's font, it's more likely to be a bullet point.
				bulletPointConfidence += 2;
			}
			else if (singleCharacter)
			{
				hasNonMatchingTextAfter = true;
			}

			bool incorrectDashesConfidence = CharCode.LatinBulletPointExceptions.Contains(firstCodePoint)
											 && (!hasSpanningSpace || !hasNonMatchingTextAfter);

			if (incorrectDashesConfidence)
			{
				TraceLineBucket("skipping: " + firstCodePoint + ": because not enough (hyphen) spaced characters");
				TraceLineBucket(lineBucket.ToString());
				return 0;
			}

			// Only the first UTF-16 unit of the code point is tested.
			if (CharCode.IsUnicodePrivateUse(firstCodePoint[0]))
			{
				bulletPointConfidence += 1;
			}

			return bulletPointConfidence;
		}


		/// <summary>
		/// Rewrite line buckets and their fragments so they mark up broken characters correctly.
		/// </summary>
		private static IEnumerable<(int index, LineBucket rewritten)> RewriteLineBucketsWithBrokenCharacters(IEnumerable<LineBucket> lineBuckets)
		{
			var metaFlag = TextCharacter.MetaFlag.Incorrect;

			foreach (var (lineBucket, originalIndex, bulletPointConfidence) in MarkBulletPointWithConfidence(lineBuckets))
			{
				// Lines scoring below 3 are left out, so Rewrite keeps their originals.
				if (bulletPointConfidence < 3)
				{
					continue;
				}

				// Marks the leading bullet point character as incorrect.
				int toIncorrect = lineBucket.LeadingWhiteSpaceCharCount;

				// Select is lazy and captures toIncorrect. The single ToList below runs it once,
				// in fragment order, as the running offset requires.
				var fragments = lineBucket.LineFragments.Select(frag =>
				{
					if (0 <= toIncorrect && toIncorrect < frag.TextCharacters.Count)
					{
						var characters = frag.TextCharacters.ToArray();

						characters[toIncorrect] = characters[toIncorrect].RewriteWithFlag(metaFlag);

						toIncorrect -= frag.TextCharacters.Count;
						// A new Fragment keeps FirstCharacterIndex with the flagged copy of the
						// characters; fragments without the target are reused as they are.
						return new Fragment(frag.FirstCharacterIndex, characters, false);
					}
					toIncorrect -= frag.TextCharacters.Count;
					return frag;
				});

				yield return (originalIndex, new LineBucket(fragments.ToList()));
			}
		}
	}
}
