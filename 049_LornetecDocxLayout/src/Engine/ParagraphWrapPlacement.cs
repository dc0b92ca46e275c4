using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Band resolution for a paragraph's floating objects. The wrap math itself (side zones,
/// vertical extent) lives in <see cref="FloatResolver"/>. This type owns the paragraph's
/// registered zones and the placement searches that consult them: the text-band search over
/// the page zones plus the paragraph's own zones, and the drop-top search.
/// </summary>
internal sealed class ParagraphWrapPlacement
{
    /// <summary>
    /// Replaced only through the constructor; every other field is cleared or refreshed by Reset.
    /// </summary>
    private ParagraphModel _paragraph;
    private List<WrapZone>? _localZones;
    private Dictionary<AnchoredObject, int>? _zoneIndex;
    private double _minSegmentWidth;
    private LayoutCompatibility _compatibility;

    public ParagraphWrapPlacement(ParagraphModel paragraph)
    {
        _paragraph = paragraph;
        // Until Reset supplies the compatibility threshold, a segment must be at least 1 unit wide
        // to count.
        _minSegmentWidth = 1;
    }

    // The paragraph's registered band zones.
    public List<WrapZone>? LocalZones => _localZones;

    /// <summary>
    /// Call before laying out the paragraph again: it drops all registered zones so stale float
    /// positions cannot narrow the new lines.
    /// </summary>
    public void Reset(LayoutCompatibility compatibility)
    {
        _localZones = null;
        _zoneIndex = null;
        _minSegmentWidth = compatibility.MinUsableSegmentWidth;
        _compatibility = compatibility;
    }

    /// <summary>
    /// Settles the segments for a line occupying [y, y + probeHeight). Returns the settled
    /// top y plus the segments; when obstacle space is too narrow, the top is pushed down to
    /// the first clear band. <paramref name="stepHeight"/> steps the settle off a
    /// contour-blocked top in increments of that height; 0 disables stepping.
    /// <paramref name="markOnlyLine"/> restricts the text band to segments that also clear
    /// the mark band.
    /// </summary>
    public (double Top, IReadOnlyList<LineSegment>? Segments, bool Blocked) ResolveLinePlacement(
        LineConstraint indent,
        int lineIndex,
        double y,
        double probeHeight,
        FloatWrapContext wrap,
        double stepHeight,
        bool markOnlyLine)
    {
        // The first line's indent extends the band searched ahead of the text start.
        // Continuation lines use no extension.
        double impression = lineIndex == 0 ? _paragraph.Properties.FirstLineIndent : 0;

        // A zero or negative first-line indent (a hanging indent) searches the plain indent range
        // and needs no trimming afterwards.
        if (impression <= 0)
            return ResolveLinePlacement(
                indent.X,
                indent.Width,
                indent.MarginX,
                indent.MarginWidth,
                y,
                probeHeight,
                wrap,
                stepHeight,
                markOnlyLine);

        // The search starts `impression` earlier and is that much wider, so a float sitting in the
        // indent area still shapes the band. Example: X 72, width 400, indent 36 searches X 36,
        // width 436.
        var raw = ResolveLinePlacement(
            indent.X - impression,
            indent.Width + impression,
            indent.MarginX,
            indent.MarginWidth,
            y,
            probeHeight,
            wrap,
            stepHeight,
            markOnlyLine);

        // Top and Blocked come from the widened search unchanged; only the segments are cut back
        // to the text start.
        return (raw.Top, TrimImpressionSegment(raw.Segments, impression), raw.Blocked);
    }

    // Trims the segments back to the text start: segments ending before it are dropped, and
    // the one straddling it is cut to begin there.
    private static IReadOnlyList<LineSegment>? TrimImpressionSegment(
        IReadOnlyList<LineSegment>? segments,
        double impression)
    {
        if (segments is not { Count: > 0 })
        {
            return segments;
        }

        // The text start is taken from the first segment's X, so it matches indentX only when that
        // segment begins at the widened left edge.
        double textStart = segments[0].X + impression;
        var trimmed = new List<LineSegment>(segments.Count);

        foreach (LineSegment segment in segments)
        {
            double end = segment.X + segment.Width;

            // The 0.01 tolerance drops slivers that end at the text start through rounding alone.
            if (end <= textStart + 0.01d)
            {
                continue;
            }

            double start = Math.Max(segment.X, textStart);
            trimmed.Add(new LineSegment(start, end - start));
        }

        return trimmed;
    }

    // Implementation of ResolveLinePlacement over plain X/width ranges.
    private (double Top, IReadOnlyList<LineSegment>? Segments, bool Blocked) ResolveLinePlacement(
        double indentX,
        double indentWidth,
        double? marginX,
        double? marginWidth,
        double y,
        double probeHeight,
        FloatWrapContext wrap,
        double stepHeight,
        bool markOnlyLine)
    {
        // With no page zones and no registered local zones nothing can obstruct the line, so y
        // stands and null segments mean an unconstrained line.
        if (wrap == null || (wrap.PageZones.Count == 0 && _localZones == null))
            return (y, null, false);

        double top = y;
        bool blocked = false;

        // Contour stepping moves only one stepHeight per pass, so it gets 64 passes; clear-y jumps
        // skip whole obstacles and get 16. When passes run out, the last top comes back with null
        // segments.
        for (int iteration = 0; iteration < (stepHeight > 0.01 ? 64 : 16); iteration++)
        {
            // A probe height of 0 or less is treated as 1 so the band always has height to test
            // against the zones.
            double bottom = top + Math.Max(probeHeight, 1);

            var segments = markOnlyLine
                ? ResolveMarkOnlySettleSegments(
                    wrap, indentX, indentWidth, marginX, marginWidth, top, bottom)
                : WrapBands.SegmentsFor(
                    wrap.PageZones.Zones, 
                    _localZones, 
                    indentX, 
                    indentWidth, 
                    top, 
                    bottom, 
                    _minSegmentWidth);

            // Null segments stop the search and return the current top with null segments.
            if (segments is null)
            {
                break;
            }

            // An empty list means the band is fully obstructed at this top, so the search moves
            // down.
            if (segments.Count > 0)
            {
                return (top, segments, blocked);
            }

            // Contour stepping is tried before the next-clear-y jump, because a contour may have
            // no single clear y below it.
            if (stepHeight > 0.01 && WrapBands.BlockedByContour(wrap.PageZones.Zones, _localZones, indentX, indentWidth, top, bottom))
            {
                top += stepHeight;
                blocked = true;
            }
            else if (WrapBands.NextClearY(wrap.PageZones.Zones, _localZones, indentX, indentWidth, top, bottom) is double next && next > top + 0.01)
            {
                top = next;
            }
            else
            {
                break;
            }
        }

        return (top, null, blocked);
    }

    // The mark-only settle: the text band's segments, restricted to those that also
    // overlap the mark band. Falls back to the text band when no mark band resolves.
    private List<LineSegment>? ResolveMarkOnlySettleSegments(
        FloatWrapContext wrap,
        double indentX,
        double indentWidth,
        double? marginX,
        double? marginWidth,
        double top,
        double bottom)
    {
        // The text band here uses a minimum width of 1 rather than _minSegmentWidth, so narrow
        // text segments survive until they are checked against the mark band.
        var textBand = WrapBands.SegmentsFor(wrap.PageZones.Zones, _localZones, indentX, indentWidth, top, bottom, 1);

        if (textBand is not { Count: > 0 })
        {
            return textBand;
        }

        double minGap = _compatibility?.MinMarkLineSegmentWidth ?? 18;
        double markX = marginX ?? indentX;
        double markWidth = marginWidth ?? indentWidth;

        // The mark band is searched with the wider MinMarkLineSegmentWidth (18 without a
        // compatibility object). When the margin range gives null, the indent range is tried.
        var markBand = WrapBands.SegmentsFor(wrap.PageZones.Zones, _localZones, markX, markWidth, top, bottom, minGap)
                       ?? WrapBands.SegmentsFor(wrap.PageZones.Zones, _localZones, indentX, indentWidth, top, bottom, minGap);

        if (markBand is null)
        {
            return textBand;
        }

        var refined = new List<LineSegment>();

        foreach (var seg in textBand)
        {
            foreach (var band in markBand)
            {
                // A text segment is kept when it overlaps any mark segment by more than 0.01; the
                // break stops it being added twice.
                if (seg.X < band.X + band.Width - 0.01 && seg.X + seg.Width > band.X + 0.01)
                {
                    refined.Add(seg);
                    break;
                }
            }
        }

        return refined;
    }

    // The next top for a strip starting at `top`: one step down when blocked by a contour,
    // otherwise the next clear y below `top`. `null` = no obstacle.
    public (double Top, bool Blocked)? NextDropTop(
        LineConstraint indent,
        double top,
        double probeHeight,
        double stepHeight,
        FloatWrapContext wrap)
    {
        // As in the settle search, a zero probe height is widened to 1.
        double bottom = top + Math.Max(probeHeight, 1);

        if (stepHeight > 0.01 && WrapBands.BlockedByContour(
                wrap.PageZones.Zones,
                _localZones, 
                indent.X, 
                indent.Width, 
                top, 
                bottom))
        {
            return (top + stepHeight, true);
        }

        if (WrapBands.NextClearY(wrap.PageZones.Zones, _localZones, indent.X, indent.Width, top, bottom)
            is { } next && next > top + 0.01)
            return (next, false);

        return null;
    }

    public bool RegisterLineFloatZones(
        in ParagraphBlockLayout.LineUnit unit,
        double paragraphTop,
        double paragraphBoxTop,
        FloatWrapContext wrap)
    {
        var anchorRect = new LayoutRect(
            unit.Line.X, 
            unit.Top, 
            unit.Line.Width, 
            unit.Box.Height);

        bool changed = false;
        List<Diagnostic>? diagnostics = null;

        foreach (var placed in unit.Line.Floats)
        {
            // Where only flow-relative anchors wrap, a float anchored some other way loses any
            // zone it registered earlier and adds none.
            if (wrap.FlowRelativeAnchorsOnly &&
                !FloatResolver.IsFlowRelativeVertical(placed.Object.Vertical.RelativeFrom))
            {
                changed |= RemovePlacedZone(placed.Object);

                continue;
            }

            var anchor = new AnchorPlacement(
                placed.Object,
                anchorRect,
                placed.MarkerX,
                paragraphTop,
                paragraphBoxTop);

            if (wrap.CellFrames is { } containingCell)
            {
                anchor = anchor.WithContainer(containingCell);
            }

            // A fresh diagnostics list is created for the first float and reused for the rest.
            var frame = FloatResolver.Resolve(
                placed.Object,
                0,
                wrap.Page,
                wrap.ColumnX,
                wrap.ColumnWidth,
                anchor,
                diagnostics ??= new(),
                _compatibility,
                wrap.SuppressFlowRelativeClamp);

            // A float that yields a side zone registers it unchanged; the empty branch only falls
            // through to registration.
            if (FloatResolver.SideZone(placed.Object, frame) is { } sideZone)
            {
            }
            else if (!wrap.TopAndBottomZones
                     || placed.Object.Wrap != FloatingWrap.TopAndBottom
                     || placed.Object.Vertical.RelativeFrom == FloatingRelativeFrom.Line
                     || frame.WrapBounds.Height <= 0
                     || paragraphBoxTop < paragraphTop - 0.01
                     && frame.WrapBounds.Y + frame.WrapBounds.Height >
                     FloatResolver.PageBottomFloor(wrap.Page) + 0.01)
            {
                changed |= RemovePlacedZone(placed.Object);

                continue;
            }
            else
            {
                // A top-and-bottom float blocks the full column width for its wrap height.
                sideZone = WrapZone.FromRect(
                    new LayoutRect(
                        wrap.ColumnX, 
                        frame.WrapBounds.Y, 
                        wrap.ColumnWidth, 
                        frame.WrapBounds.Height),
                    FloatingWrapSide.Both);
            }

            if (_localZones == null)
            {
                _localZones = new();
            }

            if (_zoneIndex == null)
            {
                // Floats are keyed by reference, so two equal-valued objects keep separate zones.
                _zoneIndex = new(ReferenceEqualityComparer.Instance);
            }

            // A float seen before updates its zone in place and reports a change only when the
            // zone differs, so a layout that has settled stops reporting changes.
            if (_zoneIndex.TryGetValue(placed.Object, out int recordedIndex))
            {
                if (!_localZones[recordedIndex].Equals(sideZone))
                {
                    _localZones[recordedIndex] = sideZone;
                    changed = true;
                }

                continue;
            }

            // The index records the zone's position in _localZones; RemovePlacedZone keeps the two
            // in step.
            _zoneIndex[placed.Object] = _localZones.Count;
            _localZones.Add(sideZone);
            changed = true;
        }

        return changed;
    }

    // A float leaving the line set drops its previously registered side zone and reindexes
    // the later ordinals. Returns whether the set changed.
    private bool RemovePlacedZone(AnchoredObject anchor)
    {
        if (_zoneIndex is null || !_zoneIndex.Remove(anchor, out int index))
        {
            return false;
        }

        // _localZones exists whenever _zoneIndex holds an entry, since both are created together
        // before the first registration.
        _localZones!.RemoveAt(index);

        // The keys are copied to an array because the loop writes to the dictionary while walking
        // it.
        foreach (var entry in _zoneIndex.Keys.ToArray())
        {
            if (_zoneIndex[entry] > index)
            {
                _zoneIndex[entry]--;
            }
        }

        return true;
    }

    // Segment-set equality within a 0.01 tolerance; two nulls are equal, null and non-null
    // are not.
    public static bool SegmentsEqual(IReadOnlyList<LineSegment> a, IReadOnlyList<LineSegment> b)
    {
        if (a is null || b is null)
        {
            return a is null && b is null;
        }

        if (a.Count != b.Count)
        {
            return false;
        }

        for (int index = 0; index < a.Count; index++)
        {
            // Segments are compared in list order, so equal sets stored in different orders count
            // as unequal.
            if (Math.Abs(a[index].X - b[index].X) > 0.01d
                || Math.Abs(a[index].Width - b[index].Width) > 0.01d)
            {
                return false;
            }
        }

        return true;
    }
}
