/*
 * Separates watermark fragments from body text, page by page. Each page's characters are grouped
 * by style signature and scored on size, colour, rotation, spacing, frequency and text, and each
 * fragment's average score picks a WatermarkCandidate kind or none. Uncertain candidates are then
 * matched by text and binned position against candidates on the pages up to two before and after,
 * and a match raises their kind. Last, candidates that still need it become watermarks only if
 * other text covers them enough. WatermarkByCandidates rewrites both pages' candidate lists, so
 * pages stream out with a two-page lag, after their last comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Color = System.Drawing.Color;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification
{
    public class WatermarkDetection : IWatermarkDetection
    {
        /// <summary>
        /// GenerateTestIndices emits exactly this many hashes per candidate: two shifts for each of
        /// four edges. WatermarkByCandidates slices hash lists by this stride.
        /// </summary>
        private const int HashCountPerCandidate = 8;

        private static readonly Regex WatermarkPattern =
            new Regex(
                "((^|\\W)(draft|confidential|((do not)|(don't)) copy|final)(\\W|$))|((^|\\W)\\d{1,2}[/\\-]\\d{2,4})|((^|W)\\d\\d[/\\-]\\d\\d[/\\-]\\d{2,4}(\\W|$))|((^|\\W)(jan(uary)?|feb(ruary)?|mar(ch)?|apr(il)?|may|june?|july?|aug(ust)?|sep(tember)?|oct(ober)?|nov(ember)?|dec(ember)?)(\\W|$))");

        public IEnumerable<PageWatermarkClassification> ClassifyPageFragments(IEnumerable<IEnumerable<Fragment>> allPageFragments)
        {
            // A sliding window holding the last two pages and their candidates; null marks a slot
            // not yet filled.
            IReadOnlyList<Fragment> previousPageFragments = null;
            IReadOnlyList<Fragment> previousPreviousPageFragments = null;
            List<WatermarkCandidate> previousCandidates = null;
            List<WatermarkCandidate> previousPreviousCandidates = null;
            foreach (var pageFragmentsEnumerable in allPageFragments)
            {
                var pageFragments = pageFragmentsEnumerable.AsReadOnlyList();
                var pageCandidates = IdentifyWatermarkFragmentCandidatesOnPage(pageFragments);
                // Earlier pages were already compared with their own predecessors. After this new
                // page is compared with both, the page two back has met every page within two of
                // it and can be finalised.
                if (previousPreviousPageFragments != null)
                {
                    WatermarkByCandidates(previousPreviousPageFragments, previousPreviousCandidates, pageFragments, pageCandidates);
                }

                if (previousPageFragments != null)
                {
                    WatermarkByCandidates(previousPageFragments, previousCandidates, pageFragments, pageCandidates);
                }

                if (previousPreviousPageFragments != null)
                {
                    yield return ClassifyPageFromCandidates(previousPreviousPageFragments, previousPreviousCandidates);
                }

                previousPreviousCandidates = previousCandidates;
                previousPreviousPageFragments = previousPageFragments;

                previousCandidates = pageCandidates;
                previousPageFragments = pageFragments;
            }

            // After the input ends, the two pages still in the window come out oldest first. A
            // single page yields only through the second branch, and no pages yield nothing.
            if (previousPreviousPageFragments != null)
            {
                Assert.That(previousPreviousCandidates != null, "previousPreviousPageCandidates != null");
                yield return ClassifyPageFromCandidates(previousPreviousPageFragments, previousPreviousCandidates);
            }

            if (previousPageFragments != null)
            {
                Assert.That(previousCandidates != null, "previousPageCandidates != null");
                yield return ClassifyPageFromCandidates(previousPageFragments, previousCandidates);
            }
        }

        /// <summary>
        /// DefinitelyIsWatermark candidates always become floating.
        /// RequiresAcrossPageMatchOrTextOverlap and RequiresTextOverlap candidates become floating
        /// only when other text covers them. RequiresAcrossPageMatchAndTextOverlap candidates were
        /// never matched across pages, so they stay in the body.
        /// </summary>
        private static PageWatermarkClassification ClassifyPageFromCandidates(
            IReadOnlyList<Fragment> fragments,
            IEnumerable<WatermarkCandidate> candidates)
        {
            var definitelyWatermarkCandidates = new List<int>();
            var potentiallyWatermarkCandidates = new List<int>();

            foreach (var candidate in candidates)
            {
                if (candidate.CandidateKind == WatermarkCandidate.Kind.DefinitelyIsWatermark)
                {
                    definitelyWatermarkCandidates.Add(candidate.FragmentIndex);
                }
                else if (candidate.CandidateKind == WatermarkCandidate.Kind.RequiresAcrossPageMatchOrTextOverlap ||
                         candidate.CandidateKind == WatermarkCandidate.Kind.RequiresTextOverlap)
                {
                    potentiallyWatermarkCandidates.Add(candidate.FragmentIndex);
                }
            }

            // Every candidate is excluded from the covering text, so candidates are judged only
            // against non-candidate fragments.
            var watermarkedIndices = potentiallyWatermarkCandidates.Count > 0
                ? FindTextOverlappedIndices(fragments, potentiallyWatermarkCandidates,
                    definitelyWatermarkCandidates.Concat(potentiallyWatermarkCandidates))
                : potentiallyWatermarkCandidates;

            var watermarks = definitelyWatermarkCandidates.Concat(watermarkedIndices).ToHashSet();

            var remaining = new List<Fragment>(fragments.Count - watermarks.Count);
            var watermarked = new List<Fragment>(watermarks.Count);

            var candidateIndex = 0;
            foreach (var fragment in fragments)
            {
                if (watermarks.Contains(candidateIndex))
                {
                    watermarked.Add(fragment);
                }
                else
                {
                    remaining.Add(fragment);
                }

                candidateIndex++;
            }

            return new PageWatermarkClassification(remaining, watermarked);
        }

        public static List<WatermarkCandidate> IdentifyWatermarkFragmentCandidatesOnPage(IReadOnlyList<Fragment> pageFragments)
        {
            // Characters per signature on the page. Signatures compare by size bucket, font name
            // and colour, so this counts characters per visual style.
            var textCharCounts =
                pageFragments
                .SelectMany(fragment => fragment.TextCharacters)
                .GroupCount(MonochromeFontRunSignature.FromTextCharacter);

            var knowledgeBase =
                new HashSet<MonochromeFontRunSignature>();
            var onLeftEdge =
                new HashSet<MonochromeFontRunSignature>();
            var onRightEdge =
                new HashSet<MonochromeFontRunSignature>();
            // A running score per signature, starting at -1.5; each fragment later averages it
            // over its characters.
            var nearOverlappingText =
                new DefaultDictionary<MonochromeFontRunSignature, double>(() => - 1.5);

            // The character-weighted mean vertical size. The bound derived from it is about 10.4
            // for a mean of 10 (2.4 + 2 + 6) and 13.6 for a mean of 20. A page without characters
            // divides 0 by 0, giving NaN, and every size comparison against the bound is then
            // false.
            var averageScore =
                textCharCounts.Sum(kvp => kvp.Key.VerticalSize * kvp.Value)
                / textCharCounts.Sum(kvp => kvp.Value);
            var watermarkScoreLowerBound =
                2.4000000000000004 + 0.2 * averageScore + 0.6 * Math.Min(12d, averageScore);

            var previousOrigin = new Point(-1000f, -1000f);
            MonochromeFontRunSignature previousSignature = default;
            // Runs of adjacent characters that share a signature within each fragment.
            // previousOrigin and previousSignature carry over across fragment boundaries.
            foreach (var monochromeFontRuns in pageFragments
                .SelectMany(fragment =>
                    fragment.TextCharacters.GroupAdjacentBy(
                        MonochromeFontRunSignature.FromTextCharacter)))
            {
                var signature = monochromeFontRuns.Key;
                // A run of 4 to 63 characters, larger than the bound, in a style with fewer than
                // 128 characters on the page and whose lowercased text matches WatermarkPattern,
                // earns a bonus once per signature. For example, size 20.8 against a bound of 10.4
                // gives min(2, 1) / 2 = 0.5, so 0.6 is added.
                if (monochromeFontRuns.Count() is < 64 and >= 4 &&
                    signature.VerticalSize > watermarkScoreLowerBound &&
                    textCharCounts[monochromeFontRuns.Key] < 128 &&
                    !knowledgeBase.Contains(signature) &&
                    WatermarkPattern.IsMatch(
                        monochromeFontRuns.Select(c => char.ToLowerInvariant(c.Character)).StringConcat()))
                {
                    knowledgeBase.Add(signature);

                    var largeSizeMultiplier =
                        Math.Min(2d, signature.VerticalSize / watermarkScoreLowerBound - 1d) / 2d;

                    nearOverlappingText[signature] += largeSizeMultiplier * 1.20;
                }

                // A mean squared rotation above π/16 (about 0.196, or |rotation| above about 0.443
                // when constant) adds 0.45 once per signature, using onLeftEdge as the
                // already-credited set. Every upright run subtracts 0.15, so styles used in many
                // upright runs sink.
                if (monochromeFontRuns.Average(c => NumericExtensions.Square(c.Transform.Rotation))
                    > Math.PI / 16)
                {
                    if (onLeftEdge.Add(signature))
                    {
                        nearOverlappingText[signature] += 0.44999999999999996;
                    }
                }
                else
                {
                    nearOverlappingText[signature] += -0.15;
                }

                // A run starting more than 600 units from where the previous run ended gives its
                // signature 0.6 once, and then the previous signature too if that is also new. The
                // start point (-1000, -1000) is over 1414 units from any point with non-negative
                // coordinates, so such a first run is credited, together with the default
                // signature.
                var currentOrigin = monochromeFontRuns.First().Origin;
                if (currentOrigin.SquaredDistanceTo(previousOrigin) > 600 * 600)
                {
                    if (onRightEdge.Add(signature))
                    {
                        nearOverlappingText[signature] += 0.6;

                        if (onRightEdge.Add(previousSignature))
                        {
                            nearOverlappingText[previousSignature] += 0.6;
                        }
                    }
                }

                previousOrigin = monochromeFontRuns.Last().Origin;
                previousSignature = signature;
            }

            // The page's last run gets the same one-time credit.
            if (onRightEdge.Add(previousSignature))
            {
                nearOverlappingText[previousSignature] += 0.6;
            }

            // Signatures with 128 or more characters skip these adjustments and keep only their
            // run-based score.
            foreach (var kvp in textCharCounts.Where(kvp => kvp.Value < 128))
            {
                var signature = kvp.Key;
                var charCount = kvp.Value;

                var monochromeRunColor = ColorExtensions.ColorFromArgb(signature.MonochromeRunColorArgb);
                var wordShadeScore = ShadeQualityScore(monochromeRunColor);
                if (wordShadeScore > 0)
                {
                    nearOverlappingText[signature] += wordShadeScore * 0.8999999999999999;
                }

                // Above three times the bound, adds 0.3 to 0.9. Otherwise adds from -1.2 up to 0.3
                // at three times the bound; for example, exactly the bound gives -1.2 + 0.2 × 1.5
                // = -0.9. The two branches meet at 0.3.
                if (signature.VerticalSize > 3 * watermarkScoreLowerBound)
                {
                    var largestHeightMultiplier = Math.Min(3d, signature.VerticalSize / watermarkScoreLowerBound - 3d) / 3d;
                    nearOverlappingText[signature] += 0.3 + largestHeightMultiplier * 0.5999999999999999;
                }
                else
                {
                    var smallZoneMultiplier = Math.Max(0d, signature.VerticalSize / watermarkScoreLowerBound - 0.5) / 2.5;
                    nearOverlappingText[signature] += -1.2 + smallZoneMultiplier * 1.50;
                }

                // 5 to 23 characters add 0.3. From 24 to 47 the added value falls linearly from
                // 0.3 toward -0.3, so 36 adds 0. From 48 to 127, 0.3 is subtracted.
                if (charCount is > 4 and < 24)
                {
                    nearOverlappingText[signature] += 0.3;
                }
                else if (charCount < 48)
                {
                    var charCountMultiplier = (charCount - 24) / 24d;

                    nearOverlappingText[signature] += 0.3 + charCountMultiplier * -0.60;
                }
                else
                {
                    nearOverlappingText[signature] += -0.30;
                }
            }

            // A fragment's suspicion is the mean score over its characters. At or below -0.6 it is
            // no candidate; below 0 it needs both a match and overlap; below 0.6 it needs either;
            // from 0.6 it is a watermark outright. For example, 0.3 gives
            // RequiresAcrossPageMatchOrTextOverlap.
            var candidateIndices =
                from pair in pageFragments.Select((f, index) => new { Fragment = f, Index = index })
                let suspicion = pair.Fragment.TextCharacters.Average(textCharacter => nearOverlappingText[MonochromeFontRunSignature.FromTextCharacter(textCharacter)])
                let fragmentIndex = pair.Index
                select
                    suspicion > -0.6
                        ? (WatermarkCandidate?)new WatermarkCandidate(fragmentIndex,
                            suspicion < 0 ? WatermarkCandidate.Kind.RequiresAcrossPageMatchAndTextOverlap
                            : suspicion < 0.6 ? WatermarkCandidate.Kind.RequiresAcrossPageMatchOrTextOverlap
                            : WatermarkCandidate.Kind.DefinitelyIsWatermark)
                        : null;

            return candidateIndices.WhereHasValue().ToList();
        }

        /// <summary>
        /// Combines a faintness score a and a colour score b as 1 - (1 - a)(1 - b), so either alone
        /// can raise the result; 0.5 and 0.5 give 0.75.
        /// </summary>
        private static double ShadeQualityScore(Color color)
        {
            // Opacity times the root-mean-square distance of R, G and B from white: 0 for white or
            // fully transparent, 1 for opaque black.
            var alphaScore = color.A / 255d * Math.Sqrt(
                (NumericExtensions.Square(255 - color.R)
                 + NumericExtensions.Square(255 - color.G)
                 + NumericExtensions.Square(255 - color.B)) / (3d * 255 * 255));

            // Maps the clipped value so that 0.9 gives 0 and 0.4 gives 1, then squares it; 0.65
            // gives 0.25.
            var shadeScore = NumericExtensions.Square(
                (NumericExtensions.ClipBetween(alphaScore, 0.9, 0.4) - 0.9) / -0.5);

            var max = Math.Max(color.R, Math.Max(color.G, color.B));
            var min = Math.Min(color.R, Math.Min(color.G, color.B));
            // The denominator is 0 only when max and min are both 0 or both 255, cases the max ==
            // min test already covers. Pure red gives 1.
            var lightness = max == min
                ? 0d
                : (max - min) / 255d / (1 - Math.Abs((max + min) / 255d - 1));
            var blueishness = NumericExtensions.ClipBetween((color.B - Math.Max(color.R, color.G)) / 255d, 0d, 1d);
            // Maps clipped lightness so that 0.05 gives 0 and 0.5 gives 1, scaled down by 1 -
            // blueishness.
            var colorfulCloudiness = (NumericExtensions.ClipBetween(lightness, .5, .05) - .05) / .45
                                     * (1 - blueishness);

            return 1 - (1 - shadeScore) * (1 - colorfulCloudiness);
        }

        /// <summary>
        /// VerticalSize is kept for scoring but is not part of equality, so sizes in one bucket
        /// make equal signatures.
        /// </summary>
        private struct MonochromeFontRunSignature : IEquatable<MonochromeFontRunSignature>
        {
            public readonly double VerticalSize;
            public readonly int RoundedSize;
            public readonly string SharedFontName;
            public readonly uint MonochromeRunColorArgb;

            private MonochromeFontRunSignature(
                double verticalSize,
                string sharedFontName,
                uint monochromeRunColorArgb)
            {
                VerticalSize = verticalSize;
                // Half-point buckets, truncated: 10.0 gives 20, 10.25 gives 20, and 10.35 gives
                // 21.
                RoundedSize = (int)(VerticalSize * 2 + 0.4);
                // A missing font name is stored as "Untitled". Only
                // default(MonochromeFontRunSignature), used as the initial previousSignature,
                // keeps a null name, which GetHashCode allows for.
                SharedFontName = sharedFontName ?? "Untitled";
                MonochromeRunColorArgb = monochromeRunColorArgb;
            }

            public static MonochromeFontRunSignature FromTextCharacter(PDFiumDocument.TextCharacter textCharacter)
            {
                return new MonochromeFontRunSignature(
                    textCharacter.FontSettings.VerticalScaleFontSize,
                    textCharacter.FontSettings.FontName,
                    ColorExtensions.ToArgb(textCharacter.FontSettings.Color));
            }

            public bool Equals(MonochromeFontRunSignature other)
            {
                return RoundedSize == other.RoundedSize &&
                       string.Equals(SharedFontName, other.SharedFontName, StringComparison.Ordinal) &&
                       MonochromeRunColorArgb == other.MonochromeRunColorArgb;
            }

            public override bool Equals(object obj)
            {
                return obj is MonochromeFontRunSignature other && Equals(other);
            }

            public override int GetHashCode()
            {
                var hashCode = RoundedSize.GetHashCode();
                hashCode = (hashCode * 397) ^ (SharedFontName != null ? SharedFontName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ MonochromeRunColorArgb.GetHashCode();
                return hashCode;
            }

            public static bool operator ==(MonochromeFontRunSignature l, MonochromeFontRunSignature r) => l.Equals(r);
            public static bool operator !=(MonochromeFontRunSignature l, MonochromeFontRunSignature r) => !l.Equals(r);
        }

        /// <summary>
        /// Compares two pages and upgrades, in place on both lists, each candidate still needing a
        /// match if any of its eight hashes equals a hash of any candidate, of any kind, on the
        /// other page. Whole-page hash lists are built only when the other page has candidates to
        /// test, and are reused by slicing.
        /// </summary>
        private static void WatermarkByCandidates(IReadOnlyList<Fragment> fragments,
            List<WatermarkCandidate> watermarkFragmentCandidates,
            IReadOnlyList<Fragment> testFragments,
            List<WatermarkCandidate> testWatermarkFragmentCandidates)
        {
            if (watermarkFragmentCandidates.Count == 0 || testWatermarkFragmentCandidates.Count == 0)
            {
                return;
            }

            // Positions in watermarkFragmentCandidates, not fragment indices. The list is null
            // when no candidate needs testing.
            var needsTestingFragmentIndices =
                watermarkFragmentCandidates
                .Count(candidate =>
                    candidate.CandidateKind == WatermarkCandidate.Kind.RequiresAcrossPageMatchAndTextOverlap ||
                    candidate.CandidateKind == WatermarkCandidate.Kind.RequiresAcrossPageMatchOrTextOverlap)
                is var needsTestingCount && needsTestingCount != 0
                    ? new List<int>(needsTestingCount)
                    : null;

            if (needsTestingFragmentIndices != null)
            {
                for (var i = 0; i < watermarkFragmentCandidates.Count; i++)
                {
                    var candidateKind = watermarkFragmentCandidates[i].CandidateKind;
                    if (candidateKind == WatermarkCandidate.Kind.RequiresAcrossPageMatchAndTextOverlap ||
                        candidateKind == WatermarkCandidate.Kind.RequiresAcrossPageMatchOrTextOverlap)
                    {
                        needsTestingFragmentIndices.Add(i);
                    }
                }
            }

            var testedFragmentIndices =
                testWatermarkFragmentCandidates
                    .Count(candidate =>
                        candidate.CandidateKind == WatermarkCandidate.Kind.RequiresAcrossPageMatchAndTextOverlap ||
                        candidate.CandidateKind == WatermarkCandidate.Kind.RequiresAcrossPageMatchOrTextOverlap)
                is var testedCount && testedCount != 0
                    ? new List<int>(testedCount)
                    : null;

            if (testedFragmentIndices != null)
            {
                for (var i = 0; i < testWatermarkFragmentCandidates.Count; i++)
                {
                    var candidateKind = testWatermarkFragmentCandidates[i].CandidateKind;
                    if (candidateKind == WatermarkCandidate.Kind.RequiresAcrossPageMatchAndTextOverlap ||
                        candidateKind == WatermarkCandidate.Kind.RequiresAcrossPageMatchOrTextOverlap)
                    {
                        testedFragmentIndices.Add(i);
                    }
                }
            }

            if (needsTestingFragmentIndices == null && testedFragmentIndices == null)
            {
                return;
            }

            // All of the second page's candidate hashes, needed only to test the first page.
            // testCandidateIndices mirrors it for the first page.
            var remainingCandidateIndices = needsTestingFragmentIndices == null
                ? null
                : GenerateTestIndices(testFragments, testWatermarkFragmentCandidates);

            var testCandidateIndices = testedFragmentIndices == null
                ? null
                : GenerateTestIndices(fragments, watermarkFragmentCandidates);

            if (needsTestingFragmentIndices != null)
            {
                List<int> needsTestingHashes;
                // Either way this holds 8 hashes per tested candidate, in the order of
                // needsTestingFragmentIndices.
                if (testCandidateIndices == null)
                {
                    needsTestingHashes = GenerateTestIndices(
                        fragments,
                        needsTestingFragmentIndices.Select(index => watermarkFragmentCandidates[index]).ToList());
                }
                else
                {
                    needsTestingHashes = new List<int>(HashCountPerCandidate * needsTestingFragmentIndices.Count);
                    foreach (var candidateIndex in needsTestingFragmentIndices)
                    {
                        for (var j = 0; j < HashCountPerCandidate; j++)
                        {
                            needsTestingHashes.Add(testCandidateIndices[HashCountPerCandidate * candidateIndex + j]);
                        }
                    }
                }

                var allTestHashes = needsTestingHashes.ToHashSet();

                // Keeps only hashes that the other page also produced, so a hit below is a
                // cross-page match.
                allTestHashes.IntersectWith(remainingCandidateIndices);

                for (var i = 0; i < needsTestingFragmentIndices.Count; i++)
                {
                    var anyTestHashExists = false;
                    for (var j = 0; j < HashCountPerCandidate; j++)
                    {
                        if (allTestHashes.Contains(
                            needsTestingHashes[HashCountPerCandidate * i + j]))
                        {
                            anyTestHashExists = true;
                            break;
                        }
                    }

                    // A raised candidate is no longer tested in later comparisons, but its hashes
                    // remain targets for other pages.
                    if (anyTestHashExists)
                    {
                        var fragmentIndex = needsTestingFragmentIndices[i];
                        var originalCandidate = watermarkFragmentCandidates[fragmentIndex];
                        watermarkFragmentCandidates[fragmentIndex] = new WatermarkCandidate(originalCandidate.FragmentIndex,
                            WitnessAdjacentDifferentPageStampOnPage(originalCandidate.CandidateKind));
                    }
                }
            }

            // The mirror test for the second page. testCandidateIndices was built before the first
            // block's upgrades and still covers every candidate.
            if (testedFragmentIndices != null)
            {
                List<int> testedHashes;
                if (remainingCandidateIndices == null)
                {
                    testedHashes = GenerateTestIndices(
                        testFragments,
                        testedFragmentIndices.Select(index => testWatermarkFragmentCandidates[index]).ToList());
                }
                else
                {
                    testedHashes = new List<int>(HashCountPerCandidate * testedFragmentIndices.Count);
                    foreach (var candidateIndex in testedFragmentIndices)
                    {
                        for (var j = 0; j < HashCountPerCandidate; j++)
                        {
                            testedHashes.Add(remainingCandidateIndices[HashCountPerCandidate * candidateIndex + j]);
                        }
                    }
                }

                var allTestedHashes = testedHashes.ToHashSet();

                allTestedHashes.IntersectWith(testCandidateIndices);

                for (var i = 0; i < testedFragmentIndices.Count; i++)
                {
                    var anyTestHashExists = false;
                    for (var j = 0; j < HashCountPerCandidate; j++)
                    {
                        if (allTestedHashes.Contains(
                            testedHashes[HashCountPerCandidate * i + j]))
                        {
                            anyTestHashExists = true;
                            break;
                        }
                    }

                    if (anyTestHashExists)
                    {
                        var fragmentIndex = testedFragmentIndices[i];
                        var originalCandidate = testWatermarkFragmentCandidates[fragmentIndex];
                        testWatermarkFragmentCandidates[fragmentIndex] = new WatermarkCandidate(originalCandidate.FragmentIndex,
                            WitnessAdjacentDifferentPageStampOnPage(originalCandidate.CandidateKind));
                    }
                }
            }
        }

        /// <summary>
        /// Callers pass only the two kinds that need a match; any other kind asserts and comes back
        /// unchanged.
        /// </summary>
        private static WatermarkCandidate.Kind WitnessAdjacentDifferentPageStampOnPage(WatermarkCandidate.Kind unwatermarked)
        {
            switch (unwatermarked)
            {
                case WatermarkCandidate.Kind.RequiresAcrossPageMatchAndTextOverlap:
                    return WatermarkCandidate.Kind.RequiresTextOverlap;
                case WatermarkCandidate.Kind.RequiresAcrossPageMatchOrTextOverlap:
                    return WatermarkCandidate.Kind.DefinitelyIsWatermark;
                default:
                    Assert.That(false, "Unknown candidate kind encountered. We should only have matched a candidate that required a match.");
                    return unwatermarked;
            }
        }

        /// <summary>
        /// Bins the left edge by 12 units and the other edges by 4, after moving the chosen edge by
        /// 4 units times its shift. For example, Top 103 bins to 25 and shifts to 24 or 26, while
        /// Left 100 stays in bin 8 for both shifts.
        /// </summary>
        private static int CombineHashCode(
            int startingHash,
            Rectangle rectangle,
            int leftShift,
            int rightShift,
            int topShift,
            int bottomShift)
        {
            var separatedLeft = ((int)rectangle.Left + leftShift * 4) / 12;
            var separatedRight = ((int)rectangle.Right + rightShift * 4) / 4;
            var separatedTop = ((int)rectangle.Top + topShift * 4) / 4;
            var separatedBottom = ((int)rectangle.Bottom + bottomShift * 4) / 4;

            var hash = startingHash;
            hash = hash * 397 ^ separatedLeft;
            hash = hash * 397 ^ separatedRight;
            hash = hash * 397 ^ separatedTop;
            hash = hash * 397 ^ separatedBottom;

            return hash;
        }


        /// <summary>
        /// Emits the left, right, top and bottom edges shifted by -1 and then +1, each time with
        /// the other edges unshifted. Identical rectangles with equal text share all eight hashes;
        /// nearby ones match only if some single-edge shift lines up all four bins.
        /// </summary>
        private static List<int> GenerateTestIndices(
            IReadOnlyList<Fragment> fragments,
            IReadOnlyList<WatermarkCandidate> candidates)
        {
            var hashIndices = new List<int>(candidates.Count * HashCountPerCandidate);

            foreach (var testIndexedCandidate in candidates)
            {
                var fragment = fragments[testIndexedCandidate.FragmentIndex];
                var sequenceHashCode = ComputeTextHash(fragment);
                var rectangle = fragment.Rectangle;

                for (var rectangleIndexIncrement = -1; rectangleIndexIncrement <= 1; rectangleIndexIncrement += 2)
                {
                    hashIndices.Add(CombineHashCode(sequenceHashCode, rectangle, rectangleIndexIncrement, 0, 0, 0));
                }
                for (var rectangleIndexIncrement = -1; rectangleIndexIncrement <= 1; rectangleIndexIncrement += 2)
                {
                    hashIndices.Add(CombineHashCode(sequenceHashCode, rectangle, 0, rectangleIndexIncrement, 0, 0));
                }
                for (var rectangleIndexIncrement = -1; rectangleIndexIncrement <= 1; rectangleIndexIncrement += 2)
                {
                    hashIndices.Add(CombineHashCode(sequenceHashCode, rectangle, 0, 0, rectangleIndexIncrement, 0));
                }
                for (var rectangleIndexIncrement = -1; rectangleIndexIncrement <= 1; rectangleIndexIncrement += 2)
                {
                    hashIndices.Add(CombineHashCode(sequenceHashCode, rectangle, 0, 0, 0, rectangleIndexIncrement));
                }
            }

            return hashIndices;
        }

        /// <summary>
        /// Text differing only in case hashes the same.
        /// </summary>
        private static int ComputeTextHash(Fragment fragment)
        {
            return EnumerableExtensions.SequenceHash(
                fragment.TextCharacters.Select(textCharacter => char.ToLowerInvariant(textCharacter.Character)));
        }

        /// <summary>
        /// Returns those of testIndices that other text covers. With several test fragments,
        /// covering fragments must also meet the test fragments' bounding rectangle. The test
        /// fragments are passed as FilterTextOverlappedIndices' searchIndices.
        /// </summary>
        private static List<int> FindTextOverlappedIndices(
            IReadOnlyList<Fragment> fragments,
            IEnumerable<int> testIndices,
            IEnumerable<int> ineligibleIndices)
        {
            var testIndicesReadOnly = testIndices.AsReadOnlyList();

            if (testIndicesReadOnly.Count == 0)
            {
                return new List<int>();
            }
            else if (testIndicesReadOnly.Count == 1)
            {
                var searchIndices = Enumerable.Range(0, fragments.Count)
                    .Except(ineligibleIndices)
                    .ToList();

                return FilterTextOverlappedIndices(
                        fragments,
                        testIndicesReadOnly,
                        searchIndices)
                    .ToList();
            }
            else
            {
                var boundingRectangle =
                    Rectangle.BoundingRectangle(testIndicesReadOnly.Select(testIndex => fragments[testIndex].Rectangle));
                var searchIndices = Enumerable.Range(0, fragments.Count)
                    .Except(ineligibleIndices)
                    .Where(index => fragments[index].Rectangle.Intersects(boundingRectangle))
                    .ToList();

                return FilterTextOverlappedIndices(
                        fragments,
                        testIndicesReadOnly,
                        searchIndices)
                    .ToList();
            }
        }

        /// <summary>
        /// Checks up to three fragments directly. Larger lists are split at their largest gaps, and
        /// each group recurses against only the testIndices fragments meeting its bounding
        /// rectangle.
        /// </summary>
        private static IEnumerable<int> FilterTextOverlappedIndices(
            IReadOnlyList<Fragment> fragments,
            IReadOnlyList<int> searchIndices,
            IReadOnlyList<int> testIndices)
        {
            if (searchIndices.Count <= 3)
            {
                foreach (var index in searchIndices)
                {
                    if (IsOverlappedByText(fragments, index, testIndices))
                    {
                        yield return index;
                    }
                }

                yield break;
            }

            var eligibleFragmentSets = PartitionRectangularPageFragmentsInVerticalRanges(fragments, searchIndices);
            var eligibleFragmentGroupsRectangles = eligibleFragmentSets.ConvertAll(
                indices =>
                    Rectangle.BoundingRectangle(indices.Select(index => fragments[index].Rectangle)));

            for (var i = 0; i < eligibleFragmentSets.Count; i++)
            {
                var searchedIndices = eligibleFragmentSets[i];

                var morticallyLimitedTestIndices = searchedIndices.Count <= 1
                    ? testIndices
                    : testIndices.Where(testIndex => fragments[testIndex].Rectangle.Intersects(eligibleFragmentGroupsRectangles[i])).ToList();

                foreach (var index in FilterTextOverlappedIndices(fragments, searchedIndices, morticallyLimitedTestIndices))
                {
                    yield return index;
                }
            }
        }

        /// <summary>
        /// The gap between consecutive indices is vertical distance plus 0.3 × horizontal distance;
        /// 10 and 20 give 16. The cut-off is the least value TopK returns for k = 4, 3 or 2, less
        /// 0.001. The last position has no following gap.
        /// </summary>
        private static List<List<int>> PartitionRectangularPageFragmentsInVerticalRanges(
            IReadOnlyList<Fragment> fragments,
            IReadOnlyList<int> searchIndices)
        {
            var mortors = searchIndices.SelectWithPrevious((previousIndex, nextIndex) =>
            {
                var previousRectangle = fragments[previousIndex].Rectangle;
                var nextRectangle = fragments[nextIndex].Rectangle;
                return previousRectangle.VerticalDistanceTo(nextRectangle) +
                       0.3 * previousRectangle.HorizontalDistanceTo(nextRectangle);
            }).ToList();
            var mortarClosedRange = (OrderStatistics.TopK(mortors, searchIndices.Count > 20 ? 4 : searchIndices.Count > 8 ? 3 : 2).Min() - 0.001);

            var partitionedPageFragmentIndices = searchIndices.SplitAfter((searchIndex, index) =>
            {
                var mortarMighty = index < mortors.Count && mortors[index] > mortarClosedRange;
                return mortarMighty;
            }).ToList();

            return partitionedPageFragmentIndices;
        }

        /// <summary>
        /// Adds up the intersected area share plus a text amount divided by 12: 1 per covering
        /// fragment over 12 characters, otherwise characters / 12. It returns true once the sum
        /// exceeds 1; 40% of the area with 8 long fragments gives about 1.07. Overlaps are summed,
        /// not merged.
        /// </summary>
        private static bool IsOverlappedByText(IReadOnlyList<Fragment> fragments, int index, IEnumerable<int> testIndices)
        {
            var indexRectangle = fragments[index].Rectangle;
            var indexArea = indexRectangle.Area;

            double cumulativeIntersection = 0;
            double presentText = 0;

            foreach (var testIndex in testIndices)
            {
                var extraneousFragment = fragments[testIndex];
                var testRectangle = extraneousFragment.Rectangle;

                if (testRectangle.Intersects(indexRectangle))
                {
                    if (extraneousFragment.TextCharacters.Count > 12)
                    {
                        presentText++;
                    }
                    else
                    {
                        presentText += extraneousFragment.TextCharacters.Count / 12D;
                    }

                    cumulativeIntersection += Rectangle.Intersection(indexRectangle, testRectangle).Area;
                }

                if (cumulativeIntersection / indexArea + presentText / 12 > 1)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
