using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.ExportComparisonAsPdf;

/// <summary>
/// Utility class for merging change anchors with page alignment information.
/// </summary>
[PublicAPI]
public static class ChangeAnchorMerger
{
    /// <summary>
    /// Merges left and right change anchors with page alignment information,
    /// mapping page indices to account for cover page and page pairs.
    /// </summary>
    /// <param name="leftAnchors">Change anchors for the left document.</param>
    /// <param name="rightAnchors">Change anchors for the right document.</param>
    /// <param name="pageAlignment">Page alignment pairs.</param>
    /// <param name="includeCoverPage">Whether a cover page is included in the PDF.</param>
    /// <returns>An enumerable containing mapped change anchors.</returns>
    public static IEnumerable<ChangeAnchor> Merge(
        IReadOnlyList<ChangeAnchor> leftAnchors,
        IReadOnlyList<ChangeAnchor> rightAnchors,
        IReadOnlyList<PdfPagePair> pageAlignment,
        bool includeCoverPage
    )
    {
        // Output pages are laid out as left/right pairs, so each alignment pair takes two page
        // slots after the optional cover page. With a cover page, pair 0 maps to pages 1 and 2,
        // pair 1 to pages 3 and 4.
        var pageOffset = includeCoverPage ? 1 : 0;
        var leftPageMap = new Dictionary<int, int>();
        var rightPageMap = new Dictionary<int, int>();

        foreach (var (left, right) in pageAlignment)
        {
            // Dictionary.Add throws if the same source page appears in two pairs.
            if (left is not null)
                leftPageMap.Add(left.Value, pageOffset);

            // The slot is advanced even when one side is missing, so a one-sided pair still
            // occupies both positions.
            pageOffset++;

            if (right is not null)
                rightPageMap.Add(right.Value, pageOffset);

            pageOffset++;
        }

        var leftMapped = leftAnchors.Select(a =>
        {
            // Every anchor's page must appear in the alignment; an unmapped page makes the indexer
            // throw when the sequence is enumerated, not when Merge returns.
            var mapped = a with { PageIndex = leftPageMap[a.PageIndex] };
            return mapped;
        });

        var rightMapped = rightAnchors.Select(a =>
        {
            var mapped = a with { PageIndex = rightPageMap[a.PageIndex] };
            return mapped;
        });

        // Sorting by output page first interleaves left and right anchors in reading order; change
        // index breaks ties on the same page.
        return leftMapped.Concat(rightMapped)
            .OrderBy(a => a.PageIndex)
            .ThenBy(a => a.ChangeIndex);
    }
}
