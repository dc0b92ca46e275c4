/*
 * Splits each page's text fragments into header, footer and body groups. DetectHeadersAndFooters
 * copies its inputs into lists, builds one PageState per page from fragments, obstacles and page
 * size, and hands the whole list to HeaderDetector and then FooterDetector. It then reads each
 * page's final header and footer depths and partitions that page's fragments against them.
 * ExposeImplementationDetails runs the same staged detection but returns the PageState objects
 * themselves. Both entry points handle a one-page input as a special case before any detection
 * runs.
 */
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.PDF.PDFiumTextExtraction.Obstacles;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter;

/// <summary>
/// Header/footer detector.
/// </summary>
public class HeaderFooterDetector : IHeaderFooterDetection
{
    /// <inheritdoc />
    public IEnumerable<PageHeaderFooterClassification> DetectHeadersAndFooters(
        IEnumerable<IReadOnlyList<Fragment>> allPageFragments,
        IEnumerable<HorizontalAndVerticalObstacles> allObstacles,
        IEnumerable<Size> pageSizes)
    {
        List<IReadOnlyList<Fragment>> fragments = allPageFragments.ToList();
        List<Size> sizes = pageSizes.ToList();
        // A single page yields one result that holds every fragment as body, with null header and
        // footer bounds.
        if (fragments.Count == 1)
        {
            // Header/footer detection doesn't work on single page documents
            yield return new(
                Array.Empty<Fragment>(),
                Array.Empty<Fragment>(),
                fragments.First().ToReadOnlyCollection(),
                null,
                null);

            yield break;
        }

        // Page states are built for all pages before any page is classified, because the detectors
        // receive the whole list at once.
        IEnumerable<PageState> allPageStates = ExposeImplementationDetailsUnchecked(
            fragments.ToList(), allObstacles.ToList(), sizes);

        foreach (
            (PageState pageState, IReadOnlyList<Fragment> pageFragments, Size pageSize)
            in allPageStates.ZipThree(fragments, sizes))
        {
            // Both cutoffs are depths. The header depth is measured down from the top edge and the
            // footer depth up from the bottom edge, so larger values mean deeper bands.
            float headerCutoff = pageState.FinalHeaderCandidate().Depth;
            float footerCutoff = pageState.FinalFooterCandidate().Depth;

            Rectangle headerBounds = Rectangle.FromEdges(0, pageSize.Width, 0, headerCutoff);
            Rectangle footerBounds = Rectangle.FromEdges(0, pageSize.Width,
                pageSize.Height - footerCutoff, pageSize.Height);

            // The header is split off first, so a fragment that would pass both tests goes to the
            // header. The extra 5 units let a fragment ending slightly past the cutoff still
            // count: with a cutoff of 60, a fragment whose bottom is at 62 passes, since 62 < 65.
            IEnumerable<Fragment> stillClassifying = pageFragments;

            (IList<Fragment> header, IList<Fragment> nonHeader) classifiedHeaders =
                stillClassifying.Partition(frag => frag.Rectangle.Bottom < headerCutoff + 5);

            IList<Fragment> headerFragments = classifiedHeaders.header;
            IList<Fragment> remaining = classifiedHeaders.nonHeader;

            (IEnumerable<Fragment> footer, IList<Fragment> nonFooter) classifiedFooters =
                remaining.Partition(frag => pageSize.Height - frag.Rectangle.Top < footerCutoff + 5);

            // A fragment is footer when its top lies within footerCutoff + 5 of the page bottom.
            // On an 800-high page with a cutoff of 50, a top at 760 gives 40 < 55.
            IEnumerable<Fragment> footerFragments = classifiedFooters.footer;
            remaining = classifiedFooters.nonFooter;

            yield return new(
                headerFragments.ToReadOnlyCollection(),
                footerFragments.ToReadOnlyCollection(),
                remaining.ToReadOnlyCollection(),
                headerBounds,
                footerBounds);
        }
    }

    /// <summary>
    /// Applies core detection algorithm then exposes the entire intermediate
    /// page state for visualisation and testing.
    /// </summary>
    public static IEnumerable<PageState> ExposeImplementationDetails(
        IEnumerable<IReadOnlyList<Fragment>> fragments,
        IEnumerable<HorizontalAndVerticalObstacles> obstacles,
        IEnumerable<Size> pageSizes)
    {
        if (fragments.Count() == 1)
        {
            // Header/footer detection doesn't work on single page documents
            return [];
        }

        return ExposeImplementationDetailsUnchecked(fragments.ToList(), obstacles.ToList(), pageSizes);
    }

    private static IEnumerable<PageState> ExposeImplementationDetailsUnchecked(
        ICollection<IReadOnlyList<Fragment>> fragments,
        IEnumerable<HorizontalAndVerticalObstacles> obstacles,
        IEnumerable<Size> pageSizes)
    {
        // Both public callers screen out one-page input before reaching here.
        Assert.That(fragments.Count >= 2, "fragments.Count >= 2");

        var pageStates = new List<PageState>(fragments.Count);

        foreach ((
            IReadOnlyList<Fragment> pageFragments,
            HorizontalAndVerticalObstacles pageObstacles,
            Size pageSize) in fragments.ZipThree(obstacles, pageSizes))
        {
            var initialState = new PageState(pageFragments, pageObstacles, pageSize);

            pageStates.Add(initialState);
        }

        HeaderDetector.DetectHeaders(pageStates);
        FooterDetector.DetectFooters(pageStates);

        return pageStates;
    }
}
