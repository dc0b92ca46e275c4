using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.PDF.PDFiumTextExtraction.Obstacles;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter;

public class PageState
{
    private readonly Size pageSize;
    private readonly Rectangle textBounds;
    private readonly List<Fragment> fragments;
    private readonly IReadOnlyList<Line> lines;
    private readonly IReadOnlyList<LineGroup> headerLineGroups;
    private readonly IReadOnlyList<LineGroup> footerLineGroups;
    private readonly float headerObstacleDepth;
    private readonly float footerObstacleDepth;
    private readonly float absoluteHeaderCutoff;
    private readonly float absoluteFooterCutoff;
    private readonly float modeFontSize;

    private readonly Dictionary<int, int> neighbouringHeaderMatches;
    private readonly Dictionary<int, int> neighbouringFooterMatches;

    private IReadOnlyList<Candidate> headerCandidates;
    private IReadOnlyList<Candidate> footerCandidates;

    public Size PageSize => pageSize;
    public Rectangle TextBounds => textBounds;
    public IReadOnlyList<Fragment> Fragments => fragments;
    public IReadOnlyList<Line> Lines => lines;
    public IReadOnlyList<LineGroup> HeaderLineGroups => headerLineGroups;
    public IReadOnlyList<LineGroup> FooterLineGroups => footerLineGroups;
    public float HeaderObstacleDepth => headerObstacleDepth;
    public float FooterObstacleDepth => footerObstacleDepth;
    public float AbsoluteHeaderCutoff => absoluteHeaderCutoff;
    public float AbsoluteFooterCutoff => absoluteFooterCutoff;
    public float ModeFontSize => modeFontSize;

    public IReadOnlyList<Candidate> HeaderCandidates
    {
        get => headerCandidates;
        set => headerCandidates = value;
    }

    public IReadOnlyList<Candidate> FooterCandidates
    {
        get => footerCandidates;
        set => footerCandidates = value;
    }

    public Dictionary<int, int> NeighbouringHeaderMatches => neighbouringHeaderMatches;
    public Dictionary<int, int> NeighbouringFooterMatches => neighbouringFooterMatches;

    public PageState(
        IEnumerable<Fragment> fragments,
        HorizontalAndVerticalObstacles obstacles,
        Size pageSize
    )
    {
        this.pageSize = pageSize;
        Rectangle rect = pageSize.ToRectangle();

        // Drop text outside the page boundary. For example, some documents have
        // fragments at x < 0 in the left margin.
        // @warning don't drop off toward the bottom of the page, we need to
        //     know the distance from bottom up to the first real text
        this.fragments = fragments
            .Where(frag =>
                Math.Abs(frag.Rectangle.IntersectionArea(rect) - frag.Rectangle.Area)
                < 0.0001 * frag.Rectangle.Area)
            .ToList();

        // Lines are consumed from the start of this order for headers and from the end for
        // footers, so changing the comparison swaps which edge each side reads.
        this.fragments.Sort((a, b) =>
            -1 * a.Rectangle.BottomLeft.CompareTo(b.Rectangle.BottomLeft));

        this.modeFontSize = Fragments.HighestFrequencyFragmentVerticalGap();
        this.lines = Fragments.GroupIntoLines().ToList();
        // With no fragments the bounds are null, and that null is passed on to FindCutoffs.
        this.textBounds = Fragments.Any()
            ? Rectangle.BoundingRectangle(Fragments.Select(frag => frag.Rectangle))
            : null;

        (float headerDepth, float footerDepth) =
            HeaderFooterObstacleDetector.FindCutoffs(obstacles, TextBounds, pageSize);

        this.headerObstacleDepth = headerDepth;
        this.footerObstacleDepth = footerDepth;

        List<Line> headerLines =
            GetLinesInDetectionRange(ClassType.Header, Lines, HeaderObstacleDepth, PageSize, modeFontSize);

        this.headerLineGroups = headerLines.GroupIntoLines(pageSize.Width).ToList();
        // Lines[headerLines.Count] is the first line not taken as header, so the cutoff stops at
        // its top if that comes before the obstacle depth. Ex: 3 header lines, line 4 top at 120
        // and obstacle depth 150 give a cutoff of 120.
        this.absoluteHeaderCutoff = headerLines.Count < Lines.Count
            ? Math.Min(Lines[headerLines.Count].Rectangle.Top, HeaderObstacleDepth)
            : HeaderObstacleDepth;

        List<Line> footerLines =
            GetLinesInDetectionRange(
                ClassType.Footer,
                Lines.EnumerateReversed().ToList(),
                FooterObstacleDepth,
                PageSize,
                modeFontSize);

        // Footer lines arrive nearest-the-edge first. They are put back in page order to group,
        // then reversed again so index 0 is the group closest to the bottom edge, which the footer
        // depth methods rely on.
        this.footerLineGroups = footerLines
            .EnumerateReversed()
            .ToList()
            .GroupIntoLines(pageSize.Width)
            .EnumerateReversed()
            .ToList();
        // Lines[Count - footerLines.Count - 1] is the nearest line above the footer lines. Ex:
        // height 800, that line's bottom at 700 and obstacle depth 120 give min(100, 120) = 100.
        this.absoluteFooterCutoff = footerLines.Count < Lines.Count
            ? Math.Min(pageSize.Height - Lines[Lines.Count - footerLines.Count - 1].Rectangle.Bottom,
                FooterObstacleDepth)
            : FooterObstacleDepth;

        // These stay empty here and are filled by the caller. Keys are offsets and values are
        // match counts, read by StrongestNeighbourOffset.
        this.neighbouringHeaderMatches = new Dictionary<int, int>();
        this.neighbouringFooterMatches = new Dictionary<int, int>();
    }

    private static List<Line> GetLinesInDetectionRange(
        ClassType type,
        IEnumerable<Line> lines,
        float obstacleDepth,
        Size pageSize,
        float pageModeFontSize
    )
    {
        List<Line> detectionLines = new List<Line>();

        Line previousLine = null;

        int maxLines = type == ClassType.Header
            ? 8
            : 10;

        // If the last line ends above 85% of the page height, the page has no text near the bottom
        // and no footer lines are collected. Ex: on an 800 high page the last line must reach
        // below 680.
        if (type == ClassType.Footer &&
            lines.Any() &&
            lines.First().Rectangle.Bottom < .85 * pageSize.Height)
        {
            return detectionLines;
        }

        // The extra item lets up to maxLines + 1 lines be accepted when no break condition fires.
        foreach (Line line in lines.Take(maxLines + 1))
        {
            if (type == ClassType.Header && line.VerticalBoundsWithLeeway().Item2 > obstacleDepth)
            {
                break;
            }

            if (type == ClassType.Footer &&
                pageSize.Height - line.VerticalBoundsWithLeeway().Item1 > obstacleDepth)
            {
                break;
            }

            float distToPageTop = type == ClassType.Header
                ? line.Rectangle.Top
                : pageSize.Height - line.Rectangle.Bottom;

            // A large gap only ends detection once the line is more than 10% of the page from its
            // edge, so spacing right at the edge is tolerated.
            if (distToPageTop > 0.1 * pageSize.Height && LineVerticalBreak(previousLine, line))
            {
                break;
            }

            // The title test applies only when the obstacle depth exceeds a quarter of the page,
            // so a deep obstacle band does not swallow body headings.
            if (obstacleDepth > .25 * pageSize.Height &&
                LooksLikeLargeOuterShiftedTitle(line, pageSize, pageModeFontSize))
            {
                break;
            }

            detectionLines.Add(line);
            previousLine = line;
        }

        return detectionLines;
    }

    /// <summary>
    /// True when the gap between the previous line and this one is more than three times
    /// the tallest font height on the previous line.
    /// </summary>
    private static bool LineVerticalBreak(Line previousLine, Line a)
    {
        if (previousLine == null)
        {
            return false;
        }

        // Each fragment is measured by its first character's font, with ascent and descent in
        // 1/1000 em units. Ex: ascent 900, descent -200 and size 10 give 11, so a jump over 33
        // counts as a break.
        float? fontsBottomToTop = previousLine.Fragments
            .Select(frag => frag.TextCharacters[0].FontSettings)
            .Max(fs =>
            {
                return
                (fs.Ascent - fs.Descent) *
                fs.FontSize / 1000;
            });

        float verticalJump = Math.Abs(a.Rectangle.Top - previousLine.Rectangle.Bottom);
        return verticalJump > 3 * fontsBottomToTop;
    }

    private static bool LooksLikeLargeOuterShiftedTitle(Line a, Size pageSize,
        float pageModeFontSize)
    {
        // A single wide fragment with no large horizontal jumps between characters is treated as a
        // continuous title line.
        if (a.Fragments.Count != 1)
        {
            return false;
        }

        Fragment frag = a.Fragments[0];
        if (frag.Rectangle.Width < .65 * pageSize.Width)
        {
            return false;
        }

        // Lines in the outermost 5% of the page are never treated as titles.
        if (frag.Rectangle.Top > .95 * pageSize.Height)
        {
            return false;
        }

        FontSettings fs = frag.TextCharacters[0].FontSettings;
        // Bold text, or text at least min(1, 10% of the mode size) larger than the mode, is
        // rejected here. Ex: mode 10 means sizes of 11 or more return false.
        if (fs.IsBold == true ||
            (fs.FontSize - pageModeFontSize) >= Math.Min(1d, .1 * pageModeFontSize))
        {
            return false;
        }

        // A gap between consecutive character lefts wider than a tenth of the page suggests
        // separate columns or fields rather than one title.
        float minJumpSize = pageSize.Width / 10f;

        return !frag.TextCharacters
            .SelectPairwise()
            .Any(p => (p.Item2.Rectangle.Left - p.Item1.Rectangle.Left) > minJumpSize);
    }

    public int StrongestNeighbourOffset(ClassType type)
    {
        Dictionary<int, int> matchesDict =
            type == ClassType.Header
            ? NeighbouringHeaderMatches
            : NeighbouringFooterMatches;

        // Callers must fill the match dictionary first, or this throws.
        if (!matchesDict.Any())
        {
            throw new InvalidOperationException("page has no matches!");
        }

        // Ties on count go to the offset nearest zero.
        return matchesDict
            .ArgMax(pair => (pair.Value, -Math.Abs(pair.Key)))
            .Key;
    }

    public int StrongestNeighbourMatch(ClassType type)
    {
        Dictionary<int, int> matchesDict =
            type == ClassType.Header
            ? NeighbouringHeaderMatches
            : NeighbouringFooterMatches;

        int strongestRelativeOffset = StrongestNeighbourOffset(type);

        int scoreAtOffset = matchesDict[strongestRelativeOffset];

        return scoreAtOffset;
    }

    public float MaxDepthToHeaderTextMatch()
    {
        int headerNeighbourOffset =
            StrongestNeighbourMatch(ClassType.Header);

        // The returned match count is used as a depth in lines. Zero, or a depth beyond the header
        // line limit, means no usable match.
        if (headerNeighbourOffset == 0 ||
            headerNeighbourOffset >= 8)
        {
            return 0;
        }

        // `headerNeighbourOffset` is the number of lines by which the document's pages match.
        // Ex. 2 corresponds to matching the second line.
        // headerLineGroups will contain a grouping for every line in the page because we request for every line
        // in detection.

        // It's possible that there's a header-y line that isn't textual content, and doesn't have a LineGroup.
        // In this case, just limit the maximum depth to 30% of the page. This is a pretty arbitrary limit
        // at the moment, but is to the point where a header exists that is textual and offset to the
        // point we'd allow caption removal in that header. 30% of the page is fairly deep on a page...
        if (headerNeighbourOffset == HeaderLineGroups.Count)
        {
            // When every grouped line matched, there is no next group to stop at, so the depth is
            // at least 30% of the page.
            return Math.Max(
                HeaderLineGroups[headerNeighbourOffset - 1].Rectangle.Bottom,
                .3f * PageSize.Height);
        }

        // Stops at the top of the first group that did not match.
        return HeaderLineGroups[headerNeighbourOffset].Rectangle.Top;
    }

    public float MaxDepthToFooterTextMatch()
    {
        int footerNeighbourOffset =
            StrongestNeighbourMatch(ClassType.Footer);

        // Zero, or a depth beyond the footer line limit, means no usable match.
        if (footerNeighbourOffset == 0 ||
            footerNeighbourOffset >= 10)
        {
            return 0;
        }

        // `footerNeighbourOffset` is the number of lines by which the document's pages match.
        // Ex. 2 corresponds to matching the second line.
        // footerLineGroups will contain a grouping for every line in the page because we request for every line
        // in detection.

        // It's possible that there's a footer-y line that isn't textual content, and doesn't have a LineGroup.
        // In this case, just limit the maximum depth to 30% of the page. This is a pretty arbitrary limit
        // at the moment, but is to the point where a footer exists that is textual and offset to the
        // point we'd allow caption removal in that footer. 30% of the page is fairly deep on a page...
        if (footerNeighbourOffset == FooterLineGroups.Count)
        {
            return Math.Max(
                PageSize.Height - FooterLineGroups[footerNeighbourOffset - 1].Rectangle.Top,
                .3f * PageSize.Height);
        }

        // Measured from the bottom edge up to the first unmatched group.
        return PageSize.Height - FooterLineGroups[footerNeighbourOffset].Rectangle.Bottom;
    }

    public Candidate InitialHeaderCandidateFromNeighbourMatching()
    {
        int depthInLines = StrongestNeighbourMatch(ClassType.Header);
        if (depthInLines == 0 || depthInLines >= 8)
        {
            // A zero-distance candidate labelled "0" stands for no header.
            return new Candidate(ClassType.Header, 0, "0", false, null, 0, 0);
        }

        // The distance reaches the bottom of the deepest matched group, and the font keys gather
        // every matched group.
        float distance = headerLineGroups[depthInLines - 1].Rectangle.Bottom;

        HashSet<FontKey> fontKeys =
            headerLineGroups
                .Take(depthInLines)
                .SelectMany(g => g.FontKeys)
                .ToHashSet();

        return new Candidate(ClassType.Header, distance, null, false, fontKeys, 0, 0);
    }

    public Candidate InitialFooterCandidateFromNeighbourMatching()
    {
        int depthInLines = StrongestNeighbourMatch(ClassType.Footer);
        if (depthInLines == 0 || depthInLines >= 10)
        {
            return new Candidate(ClassType.Footer, 0, "0", false, null, 0, 0);
        }

        LineGroup lastMatchingFooter = FooterLineGroups[depthInLines - 1];
        // Footer groups are ordered from the edge, so index depthInLines - 1 is the innermost
        // matched one and its top sets the distance.
        float distance = PageSize.Height - lastMatchingFooter.Rectangle.Top;

        HashSet<FontKey> fontKeys =
            FooterLineGroups
                .Take(depthInLines)
                .SelectMany(g => g.FontKeys)
                .ToHashSet();

        return new Candidate(ClassType.Footer, distance, null, false, fontKeys, 0, 0);
    }

    public Candidate FinalHeaderCandidate()
    {
        // HeaderCandidates is set from outside and must be non-empty before this is called.
        Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(
            HeaderCandidates.Any(),
            "HeaderCandidates.Any()");

        return HeaderCandidates.ArgMax(candidate => candidate.Score());
    }

    public Candidate FinalFooterCandidate()
    {
        // FooterCandidates is set from outside and must be non-empty before this is called.
        Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(
            FooterCandidates.Any(),
            "FooterCandidates.Any()");

        return FooterCandidates.ArgMax(candidate => candidate.Score());
    }
}
