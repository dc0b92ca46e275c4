using System.Text;
using Aspose.Slides;
using Lornetec.CDiff;
using Lornetec.CDiff.LocalCleanup;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Pptx.Redline.Extensions;

namespace Lornetec.Pptx.Redline.Comparison;

internal static class SlidesAligner
{
    /// <summary>
    /// Returns pairs in aligned order; a null side marks a slide present in only one deck.
    /// </summary>
    public static IEnumerable<(ISlide? left, ISlide? right)> Align(
        ISlideCollection left, ISlideCollection right)
    {
        var leftSlides = left.Select(s => new SlideInfo(
            TextSummary: GetTextSummary(s),
            SlideId: s.SlideId
        )).ToArray();

        var rightSlides = right.Select(s => new SlideInfo(
            TextSummary: GetTextSummary(s),
            SlideId: s.SlideId
        )).ToArray();

        // The comparison score is the match quality, so a higher value means a better pairing of
        // two slides.
        var aligned = ListAligner.Align(
            left: leftSlides,
            right: rightSlides,
            comparison: (left, right) => CompareSlides(left, right),
            maxDistance: 50,
            100);

        return aligned.Select(pair => (
            left: pair.Left.HasValue
                ? left[pair.Left.Value]
                : null,
            right: pair.Right.HasValue
                ? right[pair.Right.Value]
                : null
        ));

        // Compare two slides' text summaries.
        static int CompareSlides(SlideInfo first, SlideInfo second)
        {
            return CompareText(first.TextSummary, second.TextSummary) +
                SlideIdScore(first, second);
        }

        // If both slides have the same SlideId and at least one slide is empty,
        // treat the slides as the same slide, since empty slides can't be differentiated.
        static int SlideIdScore(SlideInfo first, SlideInfo second)
        {
            // Empty slides always score zero on text, so a shared SlideId is the only thing that
            // can pair them.
            if (first.SlideId == second.SlideId && (first.TextSummary.Length == 0 || second.TextSummary.Length == 0))
            {
                return 5;
            }

            return 0;
        }
    }

    private static string GetTextSummary(ISlide slide)
    {
        // Use larger font characters to represent the slide.

        // Larger text is weighted more than smaller text.

        // Assume that larger font characters better represent the slide.

        var textChunks = slide.GetTextWithHeights().OrderByDescending(t => t.FontHeight).ToList();

        var totalLength = textChunks.Sum(t => t.Text.Length);

        if (totalLength == 0)
        {
            // Empty slide.
            return string.Empty;
        }

        // Use half of the text for the summary, but no less than 100 characters.
        var summaryLength = Math.Max(100, totalLength / 2);

        var summaryBuilder = new StringBuilder(summaryLength);

        foreach (var chunk in textChunks.Select(chunk => chunk.Text))
        {
            if (summaryBuilder.Length + chunk.Length < summaryLength)
            {
                summaryBuilder.Append(chunk);
                continue;
            }

            // The chunk that would reach the limit is cut so the summary is exactly summaryLength
            // characters.
            var lengthToAppend = summaryLength - summaryBuilder.Length;

            summaryBuilder.Append(chunk.AsSpan(0, lengthToAppend));

            return summaryBuilder.ToString();
        }

        return summaryBuilder.ToString();
    }

    static int CompareText(string@this, string other)
    {
        // An empty side scores zero, so empty slides rely on SlideIdScore for matching.
        if (@this.IsNullOrEmpty() || other.IsNullOrEmpty())
        {
            return 0;
        }

        if (@this == other)
        {
            return 100;
        }

        var stats = SuffixAutomaton.GetDiffStats(@this, other);

        var maxLength = Math.Max(@this.Length, other.Length);

        // Ratio of shared text to the longer string; for example 40 shared characters out of 200
        // give 0.2, scored as 20.
        var percentMatch = stats.EqLength * 1.0 / maxLength;

        const float searchTextThreshold = .15f;

        // Matches at or below 15 percent score zero to avoid pairing unrelated slides.
        if (percentMatch > searchTextThreshold)
        {
            return (int)(percentMatch * 100);
        }

        return 0;
    }

    private record SlideInfo(string TextSummary, uint SlideId);
}
