/*
 * Groups text lines into paragraph buckets in several passes. Adjacent lines are first filtered
 * into candidate pairs keyed by the lower line's Index, and pairs crossing a horizontal obstacle
 * are removed. The remaining baseline gaps give one estimated line gap per font key. A single
 * forward pass then grows potential paragraphs line by line, checks each gap against a window
 * built from that estimate, and may step the index back to re-examine lines when a paragraph is
 * dissolved. Finally each potential paragraph gets its text alignment, and left-aligned ones are
 * split again at list items and changes of left edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.Obstacles;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.ParagraphBuckets
{
    public static class ParagraphBuilder
    {
        public static ParagraphBucket[] BuildParagraphBuckets
        (
            IList<ExtendedLineBucket> lineBuckets,
            IEnumerable<HorizontalObstacle> horizontalObstacles
        )
        {
            // The early return matters because the seeding step below indexes lineBuckets[0].
            if (lineBuckets.Any() == false)
            {
                return Array.Empty<ParagraphBucket>();
            }

            var lineBucketList = lineBuckets.ToList();
            // Obstacle filtering must run on the candidate pairs before gaps are collected, so
            // that gaps across an obstacle never enter the per-font estimates.
            var candidatePairs = getCandidatePairs(lineBucketList);
            PotentialPairSplitter.RemovePairsSplitByHorizontalObstacles(candidatePairs, horizontalObstacles.ToList());
            // Maps each (font name, font weight) key to a typical baseline-to-baseline distance;
            // processLine uses it as the reference size for its gap checks.
            var baselineGapEstimates = calculateBaselineGapEstimates(baselineGaps: getBaselineGaps(candidatePairs));

            var potentialParagraphs = new List<PotentialParagraph> {PotentialParagraph.FromExtendedLineBucket(lineBuckets[0])};

            // processLine returns how far to move the index. It is 1 normally, but 0 or a negative
            // step when a paragraph is dissolved and its later lines must be processed again.
            var lineBucketIdx = 1;
            while (lineBucketIdx < lineBuckets.Count)
            {
                lineBucketIdx += processLine(
                    lineBucketIdx,
                    lineBuckets,
                    candidatePairs,
                    potentialParagraphs,
                    baselineGapEstimates: baselineGapEstimates
                );
            }

            // Alignment is set only after every line is assigned, because the splitting below
            // depends on it.
            foreach (var pp in potentialParagraphs)
            {
                pp.SetTextAlignment();
            }

            return potentialParagraphs.SelectMany(potentialParagraphToParagraphBuckets).ToArray();
        }
        
        /// <summary>
        /// Returns the pairs yielded by SelectPairwise that may belong to one paragraph. They are
        /// keyed by the lower line's Index, so processLine can test a line with one lookup, and a
        /// later pair with the same Index overwrites an earlier one.
        /// </summary>
        private static Dictionary<int, (ExtendedLineBucket prev, ExtendedLineBucket cur)> getCandidatePairs(IEnumerable<ExtendedLineBucket> lineBuckets)
        {
            var result = new Dictionary<int, (ExtendedLineBucket prev, ExtendedLineBucket cur)>();

            foreach (var (prev, cur) in lineBuckets.SelectPairwise())
            {
                var prevRot = prev.RotationGroup;
                var curRot = cur.RotationGroup;
                
                // Unrotated pairs need a shared font family, a plausible vertical gap and at least
                // a quarter of horizontal overlap. Pairs in the same non-zero rotation group are
                // accepted without these checks, and pairs with mixed rotations are never kept.
                if (prevRot == 0 && curRot == 0)
                {
                    var commonFonts = prev.CommonFontFamilyKeys.Intersect(cur.CommonFontFamilyKeys);
                    if (commonFonts.Any() == false)
                    {
                        continue;
                    }
                    
                    var baselineGap = cur.Baseline - prev.Baseline;
                    // Example: with BaseLineHeight 10 and MaxLineHeight 12 on the lower line, only
                    // gaps from 6 to 24 are kept, and a negative gap fails the first test.
                    if (baselineGap < cur.BaseLineHeight * 0.6f || baselineGap > cur.MaxLineHeight * 2f)
                    {
                        continue;
                    }
                    
                    if (cur.HorizontalIntersectionRatio(prev) < 0.25f)
                    {
                        continue;
                    }
                } 
                else if (prevRot != curRot)
                {
                    continue;
                }
                
                result[cur.Index] = new(prev, cur);
            }

            return result;
        }
        
        /// <summary>
        /// Collects baseline gaps only from unrotated candidate pairs whose first common font keys
        /// match in both parts, and groups the gaps under that key.
        /// </summary>
        private static Dictionary<(string, int), List<float>> getBaselineGaps(
            Dictionary<int, (ExtendedLineBucket prev, ExtendedLineBucket cur)> potentialPairs
        )
        {
            // A list is created when its key is first used and gets a gap at once, so no returned
            // list is empty and Min in the estimate step cannot fail.
            var baselineGaps = new DefaultDictionary<(string, int), List<float>>(() => new List<float>(100));

            foreach (var (prev, cur) in potentialPairs.Values)
            {
                // Indexing CommonFontKeys[0] requires each paired line to have at least one font
                // key.
                var prevCommonFontKey = prev.CommonFontKeys[0];
                var curCommonFontKey = cur.CommonFontKeys[0];
                if (prevCommonFontKey.Item1 != curCommonFontKey.Item1 ||
                    prevCommonFontKey.Item2 != curCommonFontKey.Item2 ||
                    prev.RotationGroup != 0 || cur.RotationGroup != 0)
                {
                    continue;
                }

                var baselineGap = cur.Baseline - prev.Baseline;
                baselineGaps[curCommonFontKey].Add(baselineGap);
            }

            return baselineGaps;
        }
        
        private static Dictionary<(string, int), float> calculateBaselineGapEstimates(
            Dictionary<(string, int), List<float>> baselineGaps
        )
        {
            var result = new Dictionary<(string, int), float>();
            
            foreach (var kvp in baselineGaps)
            {
                var gaps = kvp.Value;

                // Small samples use the average of the gaps lying within max(2, 4% of min) above
                // the smallest gap. Example: gaps 14, 14.5, 15.2 and 20 give a window from 14 to
                // 16 and an estimate of about 14.57.
                if (gaps.Count <= 10)
                {
                    var min = gaps.Min();
                    var delta = Math.Max(2f, min * 0.04f);
                    var max = min + delta;
                    var estimatedGap = gaps.Where(gap => min <= gap && gap <= max).Average();
                    result[kvp.Key] = estimatedGap;
                    continue;
                }

                result[kvp.Key] = calculateLikelyBaselineGap(gaps);
            }

            return result;
        }

        /// <summary>
        /// Finds a dense cluster by sliding a window of plus or minus max(1, 2% of the value) over
        /// the sorted distinct gaps, using two pointers. The first value whose window holds more
        /// than 20% of all gaps becomes the candidate. The scan then stops once a window holds
        /// fewer gaps than the candidate's window, so later clusters never replace it. The result
        /// is the mean of the gaps in the window around the candidate, or around the smallest gap
        /// if no value qualifies.
        /// </summary>
        private static float calculateLikelyBaselineGap(List<float> gaps)
        {
            int? likelyBaselineGapArrayStartIndex = null;
            float? likelyBaselineGap = null;

            // Sorts the caller's list in place; both the binary search and the forward-only
            // pointers rely on ascending order.
            gaps.Sort();

            var min = gaps[0];
            var delta = Math.Max(1f, min * 0.04f / 2f);
            var max = min + delta;

            var highStartIdx = 0;
            var highEndIdx = gaps.BinarySearch(max);
            // For a value that is not found, ~highEndIdx is the insertion point, which equals the
            // number of gaps smaller than max.
            highEndIdx = highEndIdx < 0 ? ~highEndIdx : highEndIdx;
            
            var highHalfCount = highEndIdx;
            var highHalfCountThreshold = 0.2 * gaps.Count;
            if (highHalfCount > highHalfCountThreshold)
            {
                // likelyBaselineGapArrayStartIndex stores this window count, which later windows
                // are compared against.
                likelyBaselineGapArrayStartIndex = highHalfCount;
                likelyBaselineGap = min;
            }
            
            var previous = min;
            foreach (var gap in gaps.Skip(1))
            {
                // Equal values share one window, so each distinct gap is examined once.
                if (gap.Equals(previous))
                {
                    continue;
                }

                previous = gap;

                var newDelta = Math.Max(1f, gap * 0.04f / 2f);
                var newMin = gap - newDelta;
                // Both pointers only move forward because the windows shift right as gap grows.
                // This loop stays in range because gap itself lies at or after highStartIdx and is
                // above newMin.
                while (gaps[highStartIdx] < newMin)
                {
                    ++highStartIdx;
                }

                var newMax = gap + newDelta;
                while (highEndIdx < gaps.Count && gaps[highEndIdx] <= newMax)
                {
                    ++highEndIdx;
                }

                var newHalfCount = highEndIdx - highStartIdx;
                if (likelyBaselineGapArrayStartIndex.HasValue == false)
                {
                    if (newHalfCount > highHalfCountThreshold)
                    {
                        // Example: with 20 gaps the threshold is 4, so the first distinct gap
                        // whose window covers at least 5 gaps is chosen and its count is recorded.
                        likelyBaselineGapArrayStartIndex = newHalfCount;
                        likelyBaselineGap = gap;
                    }
                }
                else if (newHalfCount < likelyBaselineGapArrayStartIndex)
                {
                    // Windows past a thinning cluster are not examined.
                    break;
                }
            }

            var likelyBaselineGap_ = likelyBaselineGap ?? min;

            // The final average uses the same half-width rule centred on the chosen gap. The
            // chosen gap lies inside its own window, so Average always has at least one value.
            delta = Math.Max(1f, likelyBaselineGap_ * 0.04f / 2f);
            var min_ = likelyBaselineGap_ - delta;
            var max_ = likelyBaselineGap_ + delta;

            return gaps.Where(gap => min_ <= gap && gap <= max_).Average();
        }

        /// <summary>
        /// Returns the accepted range for the next baseline gap, 4% either side of an expected
        /// value. The heights of both lines are rescaled by lineBucketFontSizeValue over each
        /// line's BaseLineHeight, and (LineSpacing - 1) times the last line's scaled MaxLineHeight
        /// is added.
        /// </summary>
        private static (float, float) getValidBaselineGapRange
                (PotentialParagraph pp, ExtendedLineBucket line, float lineBucketFontSizeValue)
        {
            var lastLine = pp.ExtendedLineBuckets.LastItem();
            
            var ratio1 = lineBucketFontSizeValue / lastLine.BaseLineHeight;
            var ratio2 = lineBucketFontSizeValue / line.BaseLineHeight;

            var h1 = lastLine.MaxDescent * ratio1;
            var h2 = line.MaxAscent * ratio2;
            var h3 = lastLine.MaxLineHeight * ratio1;

            // Example: an estimate of 12 with both BaseLineHeights 10 gives a ratio of 1.2.
            // MaxAscent 8 and MaxDescent -2 then give h2 - h1 = 9.6 + 2.4 = 12, and with
            // LineSpacing 1 the range is 11.52 to 12.48.
            var expectedGap = (h2 - h1) + h3 * (pp.LineSpacing - 1);
            
            // Define a tolerance zone.
            var tolerance = expectedGap * 0.04f;

            var minGap = expectedGap - tolerance;
            var maxGap = expectedGap + tolerance;

            return (minGap, maxGap);
        }

        /// <summary>
        /// Inverts the expected-gap formula to express an observed gap as a line-spacing multiple,
        /// dividing by the last line's unscaled MaxLineHeight.
        /// </summary>
        private static float getTestLargeGapMultiple(float baselineGap, PotentialParagraph pp, ExtendedLineBucket line, float lineBucketFontSizeValue)
        {
            var lastLine = pp.ExtendedLineBuckets.LastItem();

            var ratio1 = lineBucketFontSizeValue / lastLine.BaseLineHeight;
            var ratio2 = lineBucketFontSizeValue / line.BaseLineHeight;

            var h1 = lastLine.MaxDescent * ratio1;
            var h2 = line.MaxAscent * ratio2;

            var gapMultiple = 1.0f + ((baselineGap - (h2 - h1)) / lastLine.MaxLineHeight);

            // Example: a gap of 15 with h2 - h1 = 12 and MaxLineHeight 10 gives 1.3. Any result up
            // to 1.05 is treated as normal spacing 1.
            return gapMultiple > 1.05 ? gapMultiple : 1f;
        }
        
        /// <summary>
        /// Decides what happens to lineBuckets[lineBucketIdx] against the last potential paragraph
        /// and returns the index step for the caller's loop. The line joins that paragraph or
        /// starts a new one. When a paragraph with widened spacing proves inconsistent, that
        /// paragraph is instead split into its first line and a fresh paragraph from its second
        /// line.
        /// </summary>
        private static int processLine(
            int lineBucketIdx,
            IList<ExtendedLineBucket> lineBuckets,
            IReadOnlyDictionary<int, (ExtendedLineBucket prev, ExtendedLineBucket cur)> potentialPairs,
            IList<PotentialParagraph> potentialParagraphs,
            IReadOnlyDictionary<(string fontName, int fontWeight), float> baselineGapEstimates
        )
        {
            var line = lineBuckets[lineBucketIdx];
            
            // Without a candidate pair the line cannot continue the line above it.
            if (!potentialPairs.ContainsKey(line.Index))
            {
                return addPotentialParagraphFromLineAndGetResult(line);
            }

            var potentialParagraph = potentialParagraphs.Last();
            // A change in the all-caps bold flag always starts a new paragraph.
            if (potentialParagraph.IsAllCapsBold != line.IsAllCapsBold)
            {
                return addPotentialParagraphFromLineAndGetResult(line);
            }
            
            var lastLine = potentialParagraph.ExtendedLineBuckets.LastItem();
            
            var lineBucketFontSizeValue = 0f;

            // All stops at the first key that has an estimate, leaving lineBucketFontSizeValue set
            // to that key's gap. The line starts a new paragraph only if no key of the last line
            // has an estimate.
            if (lastLine.CommonFontKeys.All(key => baselineGapEstimates.TryGetValue(key, out lineBucketFontSizeValue) == false))
            {
                return addPotentialParagraphFromLineAndGetResult(line);
            }
            
            // Check if dealing with header
            if (lineBucketIdx + 1 < lineBuckets.Count)
            {
                var nextLine = lineBuckets[lineBucketIdx+1];
                if (potentialPairs.ContainsKey(nextLine.Index))
                {
                    var firstTextCharacter = line.TextCharacters[0];
                    // A line of more than three characters made of one repeated '.', '_' or '-'
                    // plus whitespace, followed by another paired line, is kept apart as its own
                    // paragraph. TextCharacters[0] requires the line to be non-empty.
                    if (firstTextCharacter.Character.IsAnyOf('.','_','-') &&
                        line.TextCharacters.Count > 3 &&
                        line.TextCharacters.All(tc => tc.Character == firstTextCharacter.Character || tc.IsWhitespace())
                    )
                    {
                        return addPotentialParagraphFromLineAndGetResult(line);
                    }
                }
            }
            
            // Check if gap between line and paragraph is expected
            var (minBaselineGap, maxBaselineGap) = getValidBaselineGapRange(
                potentialParagraph,
                line,
                lineBucketFontSizeValue
            );
            var baselineGap = line.Baseline - lastLine.Baseline;
            
            // Adds the line and records its gap as LineSpacing only when the gap exceeds the
            // range. The other callers reach this only with gaps inside or below the range, so in
            // effect only a paragraph's second line sets the spacing.
            void stopBreaking()
            {
                potentialParagraph.AddLine(line);
                
                if (baselineGap > maxBaselineGap)
                {
                    potentialParagraph.LineSpacing = getTestLargeGapMultiple(
                        baselineGap,
                        potentialParagraph,
                    line,
                        lineBucketFontSizeValue
                    );
                }
            }
            
            // First Line In The Paragraph
            if (potentialParagraph.ExtendedLineBuckets.Count == 1)
            {
                // The second line always joins, whatever its gap, and fixes the spacing that later
                // lines are checked against.
                stopBreaking();
                return 1; // Add line to Paragraph & move to next line
            }

            // BaselineGaps are irregular.
            if (potentialParagraph.LineSpacing > 1)
            {
                // With widened spacing a line must fit the range; a larger gap after at least
                // three lines simply starts a new paragraph.
                if (minBaselineGap <= baselineGap)
                {
                    if (baselineGap <= maxBaselineGap)
                    {
                        stopBreaking();
                        return 1;
                    }

                    if (baselineGap > maxBaselineGap && potentialParagraph.ExtendedLineBuckets.Count >= 3)
                    {
                        return addPotentialParagraphFromLineAndGetResult(line);
                    }
                }

                // Reached when the gap is below the range, or above it while the paragraph holds
                // only two lines. The paragraph is rebuilt as its first line alone, and a new
                // paragraph starts from its second line.
                var firstLine = potentialParagraph.ExtendedLineBuckets[0];
                // Replace last element in the list
                potentialParagraphs[^1] = PotentialParagraph.FromExtendedLineBucket(firstLine);

                var secondLine = potentialParagraph.ExtendedLineBuckets[1];
                potentialParagraphs.Add(
                    PotentialParagraph.FromExtendedLineBucket(secondLine)
                );

                // Example: for an old paragraph A, B, C and current line D this returns -1. C is
                // then processed again against the new paragraph [B], followed by D. With only A
                // and B it returns 0, and D is retried.
                return 2 - potentialParagraph.ExtendedLineBuckets.Count;
            }

            // With normal spacing a gap above the range breaks the paragraph, while any smaller
            // gap, even one below the range, joins.
            if (baselineGap > maxBaselineGap)
            {
                return addPotentialParagraphFromLineAndGetResult(line);
            }
            
            // Default
            {
                stopBreaking();
                return 1;
            }

            // Always returns 1, so callers can return its result directly.
            int addPotentialParagraphFromLineAndGetResult(ExtendedLineBucket lineBucket)
            {
                var newPotentialParagraph = PotentialParagraph.FromExtendedLineBucket(lineBucket);
                potentialParagraphs.Add(newPotentialParagraph);
                return 1;
            }
        }
        
        /// <summary>
        /// Splits one potential paragraph into buckets. After each PopFirstNLinesAsParagraphBucket
        /// call it recurses on the same object, so the remaining lines go through the same rules.
        /// </summary>
        private static IEnumerable<ParagraphBucket> potentialParagraphToParagraphBuckets(PotentialParagraph potentialParagraph)
        {
            if (potentialParagraph.ExtendedLineBuckets.Any() == false)
            {
                yield break;
            }

            // Multiple extended line buckets are combined only, if their alignment is not the default left alignment.
            // Example: For centered or right-aligned blocks of text.
            if (
                potentialParagraph.ExtendedLineBuckets.Count == 1 ||
                potentialParagraph.TextAlignment != TextAlignment.Left ||
                potentialParagraph.ExtendedLineBuckets[0].RotationGroup != 0
            )
            {
                // Single lines, non-left-aligned blocks and blocks whose first line is rotated
                // stay whole.
                yield return potentialParagraph.AsParagraphBucket();
                yield break;
            }

            foreach (var (line, index) in potentialParagraph.ExtendedLineBuckets.SelectWithIndex().Skip(1))
            {
                // A list item starts a new bucket at its own line.
                if (line.IsListItem)
                {
                    yield return potentialParagraph.PopFirstNLinesAsParagraphBucket(index);
                    foreach (var ppb in potentialParagraphToParagraphBuckets(potentialParagraph))
                    {
                        yield return ppb;
                    }

                    yield break;
                }

                var previousLine = potentialParagraph.ExtendedLineBuckets[index-1];
                var previousLineLeft = previousLine.Bounds.Left;
                const float tolerance = 0.2f;
                const float tolerance16Reciprocal = 16f;
                // delta is 20% of the font size of the previous line's first character. Example:
                // font size 10 gives delta 2, so a left edge within 2 of the previous line's
                // continues the paragraph. The second line may also start up to 32 further left
                // than the first.
                var delta = tolerance * previousLine.TextCharacters[0].FontSettings.FontSize;
                if ((previousLineLeft - delta < line.Bounds.Left && line.Bounds.Left < previousLineLeft + delta) ||
                    (index == 1 && line.Bounds.Left < previousLineLeft && line.Bounds.Left > previousLineLeft - tolerance16Reciprocal * delta))
                {
                    continue;
                }

                // After a list item, or after a first line that starts with a one-character word,
                // a line can still continue if it lines up with the text after the list marker.
                if (previousLine.IsListItem || (
                        index == 1 && previousLine.Words.First().Text.Length == 1
                    ))
                {
                    // Words are appended while the concatenation still passes IsListIdentifier;
                    // the first word that fails marks where the item's text begins.
                    var listIdentifierString = previousLine.Words.First().Text;
                    Word? firstWordPastListIdentifier = null;
                    foreach (var word in previousLine.Words.Skip(1))
                    {
                        listIdentifierString += word.Text;
                        if (ExtendedLineBucket.IsListIdentifier(listIdentifierString))
                        {
                            continue;
                        }

                        firstWordPastListIdentifier = word;
                        break;
                    }

                    // Without such a word the left edge is negative infinity, so the difference is
                    // infinite and this test fails.
                    if (Math.Abs((firstWordPastListIdentifier?.Bounds.Left ?? float.NegativeInfinity) - line.Bounds.Left) < delta)
                    {
                        continue;
                    }
                }

                // Any other change of left edge ends the bucket before this line.
                yield return potentialParagraph.PopFirstNLinesAsParagraphBucket(index);
                foreach (var ppb in potentialParagraphToParagraphBuckets(potentialParagraph))
                {
                    yield return ppb;
                }

                yield break;
            }

            // Every line passed the checks, so the paragraph stays one bucket.
            yield return potentialParagraph.AsParagraphBucket();
        }
    }
}
