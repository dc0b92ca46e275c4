using System;
using System.Collections.Generic;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine
{
    // A rectangle that body text must flow around: the footprint (bounding box) of one floating
    // drawing, carried with its wrap side.
    internal readonly record struct WrapZone(double Left,
                                             double Right,
                                             double Top,
                                             double Bottom,
                                             FloatingWrapSide Side)
    {
        public static WrapZone FromRect(LayoutRect rect, FloatingWrapSide side)
        {
            return new WrapZone(rect.X, rect.X + rect.Width, rect.Y, rect.Y + rect.Height, side);
        }

        // Optional wrap polygon, in coordinates relative to `ContourFrame`. When present,
        // `HorizontalExtent` returns the polygon's span within a band (widened by the pads)
        // instead of the whole bounding box.
        public FloatingWrapPolygon? Contour { get; init; }
        public LayoutRect ContourFrame { get; init; }
        public double ContourPadLeft { get; init; }
        public double ContourPadRight { get; init; }

        // The zone's horizontal extent across `top..bottom`: the contour's span within that band
        // (clamped to the contour's vertical bounds) when a usable contour exists, else `Left..Right`.
        public (double Left, double Right) HorizontalExtent(double top, double bottom)
        {
            FloatingWrapPolygon? contour = Contour;
            // A zero or negative frame height would divide by zero below, so such a zone falls
            // back to its bounding box.
            if (contour is null || contour.Bounds is not { } bounds || ContourFrame.Height <= 0)
                return (Left, Right);

            LayoutRect frame = ContourFrame;
            // The polygon bounds are fractions of the frame (`Item2` is the top, `Item4` the
            // bottom), so they are scaled to page units. Example: with frame Y=100, Height=200 and
            // a top of 0.25, the contour's top is 150.
            double contourTop = frame.Y + bounds.Item2 * frame.Height;
            double contourBottom = frame.Y + bounds.Item4 * frame.Height;
            // The band is clamped to the contour's vertical range before it is turned back into
            // fractions, so a band that reaches past the polygon still gets the polygon's nearest
            // span rather than no span at all.
            double bandTop = (Math.Clamp(top, contourTop, contourBottom) - frame.Y) / frame.Height;
            double bandBottom = (Math.Clamp(bottom, contourTop, contourBottom) - frame.Y) / frame.Height;
            if (contour.HorizontalExtent(bandTop, bandBottom) is not { } span)
                return (Left, Right);

            // The pads are applied in page units after scaling, so they widen the span by a fixed
            // distance whatever the frame size.
            return (frame.X + span.Item1 * frame.Width - ContourPadLeft,
                    frame.X + span.Item2 * frame.Width + ContourPadRight);
        }
    }

    // A mutable container for the page's floating-wrap zones. `TruncateTo` drops the zones
    // added after a previously captured count.
    internal sealed class WrapZoneSet
    {
        private readonly List<WrapZone> _zones = new();

        public IReadOnlyList<WrapZone> Zones => _zones;
        public int Count => _zones.Count;

        public void Add(WrapZone zone) => _zones.Add(zone);
        public void Clear() => _zones.Clear();

        public void TruncateTo(int count)
        {
            // The count must lie in 0..Count. Passing the current `Count` removes nothing.
            ArgumentOutOfRangeException.ThrowIfNegative(count);
            ArgumentOutOfRangeException.ThrowIfGreaterThan(count, _zones.Count);
            _zones.RemoveRange(count, _zones.Count - count);
        }
    }

    // The column geometry and page zone set that text flowing in a column wraps around,
    // with flags selecting how floating zones are registered.
    internal sealed record FloatWrapContext(PageSetup Page,
                                            double ColumnX,
                                            double ColumnWidth,
                                            WrapZoneSet PageZones)
    {
        public bool SuppressFlowRelativeClamp { get; init; }

        public bool FlowRelativeAnchorsOnly { get; init; }

        public bool TopAndBottomZones { get; init; }

        // Container frames of the cell the text flows in, when it flows in one.
        public CellContainerFrames? CellFrames { get; init; }
    }

    internal static class WrapBands
    {
        // The free horizontal segments of the column `[x, x + width]` within the band `top..bottom`,
        // after cutting out every zone that blocks it; segments narrower than `minUsableWidth` are
        // dropped. `null` when no zone blocks the band.
        public static List<LineSegment>? SegmentsFor(IReadOnlyList<WrapZone> zones,
                                                     IReadOnlyList<WrapZone>? extraZones,
                                                     double x,
                                                     double width,
                                                     double top,
                                                     double bottom,
                                                     double minUsableWidth)
        {
            List<(double, double)>? segments = null;
            CollectInterferenceIntervals(zones, x, width, top, bottom, ref segments);
            if (extraZones != null)
                CollectInterferenceIntervals(extraZones, x, width, top, bottom, ref segments);

            // A `null` result means no zone touched the band. An empty list means zones cover it
            // completely, or every free piece is narrower than `minUsableWidth`, and callers rely
            // on that difference.
            if (segments == null) return null;

            var result = new List<LineSegment>();
            // Narrow gaps are dropped only after every zone has been cut, so a gap that a later
            // zone trims is measured at its final width.
            foreach ((double from, double to) in segments)
                if (to - from >= minUsableWidth) result.Add(new LineSegment(from, to - from));
            return result;
        }

        // The widest free segment of the band, or `null` when nothing blocks it or nothing usable remains.
        public static LineSegment? WidestClearSegment(IReadOnlyList<WrapZone> zones,
                                                      double x,
                                                      double width,
                                                      double top,
                                                      double bottom,
                                                      double minUsableWidth)
        {
            var bands = SegmentsFor(zones, null, x, width, top, bottom, minUsableWidth);
            if (bands == null || bands.Count == 0) return null;
            // With equal widths the first, leftmost segment wins, because only a strictly wider
            // candidate replaces it.
            LineSegment best = bands[0];
            foreach (LineSegment candidate in bands)
                if (candidate.Width > best.Width) best = candidate;
            return best;
        }

        // The lowest y just past a zone overlapping this band -- where a blocked block should
        // retry. `null` when no zone overlaps (the blockage is not a zone; terminate, don't loop).
        public static double? NextClearY(IReadOnlyList<WrapZone> zones,
                                         IReadOnlyList<WrapZone>? extraZones,
                                         double x,
                                         double width,
                                         double top,
                                         double bottom)
        {
            double? result = null;
            // Takes the nearest bottom edge among the colliding zones, not the farthest. A caller
            // can then retry just below it and pick up the next zone on a later pass.
            AccumulateNextClearY(zones, x, width, top, bottom, ref result);
            if (extraZones != null) AccumulateNextClearY(extraZones, x, width, top, bottom, ref result);
            return result;
        }

        // Lowers `y` past the zones selected by `clear` (left, right or all) until none of them
        // covers `y`, for at most 16 steps.
        public static double ClearY(IReadOnlyList<WrapZone> zones,
                                    IReadOnlyList<WrapZone>? extraZones,
                                    double x,
                                    double width,
                                    double y,
                                    BreakClear clear)
        {
            double result = y;
            // Each step lowers `y` to the nearest qualifying bottom edge, and that may fall inside
            // another zone. Sixteen steps bound the chain of stacked zones that can be cleared,
            // and any zone still covering `y` afterwards is left in place.
            for (int i = 0; i < 16; i++)
            {
                double? next = null;
                LowerClearBoundaryIfInterferenceBlocksLineBox(zones, x, width, result, clear, ref next);
                if (extraZones != null)
                    LowerClearBoundaryIfInterferenceBlocksLineBox(extraZones, x, width, result, clear, ref next);
                // Stops once no selected zone covers `result`, or once the next bottom edge is
                // less than 0.01 lower. A zone whose bottom sits at or above `result` therefore
                // cannot loop.
                if (next is null || next <= result + 0.01) break;

                result = next.Value;
            }
            return result;
        }

        // Accumulates, into `next`, the lowest bottom edge of each zone covering `y` whose
        // interior span qualifies under `clear`: `Left` takes zones touching the column's left
        // edge, `Right` those touching its right edge, anything else any zone overlapping the column.
        private static void LowerClearBoundaryIfInterferenceBlocksLineBox(IReadOnlyList<WrapZone> zones, double x, double width,
                                                                          double y, BreakClear clear, ref double? next)
        {
            foreach (WrapZone zone in zones)
            {
                // Both tests are offset by the same 0.01, so a zone whose bottom edge lies within
                // 0.01 below `y` counts as already cleared. That keeps `ClearY` from stepping by
                // amounts of floating-point noise.
                if (zone.Top > y + 0.01 || zone.Bottom <= y + 0.01) continue;
                (double l, double r) = InteriorSpan(in zone, x, width, y, y);
                bool matches = clear switch
                {
                    BreakClear.Left => l <= x + 0.01 && r > x + 0.01,
                    BreakClear.Right => r >= x + width - 0.01 && l < x + width - 0.01,
                    _ => l < x + width - 0.01 && r > x + 0.01,
                };
                if (!matches) continue;
                if (next is null || zone.Bottom < next) next = zone.Bottom;
            }
        }

        // Accumulates into `clear` the lowest bottom edge of any zone that collides with the band.
        private static void AccumulateNextClearY(IReadOnlyList<WrapZone> zones, double x, double width,
                                                 double top, double bottom, ref double? clear)
        {
            foreach (WrapZone zone in zones)
            {
                if (!Collides(in zone, x, width, top, bottom)) continue;
                if (clear is null || zone.Bottom < clear) clear = zone.Bottom;
            }
        }

        // Whether a zone overlaps the column both vertically and horizontally, the horizontal
        // overlap being taken with the zone's interior span (`InteriorSpan`).
        private static bool Collides(in WrapZone zone, double x, double width, double top, double bottom)
        {
            (double extentLeft, double extentRight) = InteriorSpan(in zone, x, width, top, bottom);
            // The 0.01 margin makes zones that merely abut the band or the column edge count as
            // clear, so rounding in stacked positions doesn't block a line.
            return zone.Top < bottom - 0.01 && zone.Bottom > top + 0.01 &&
                   extentLeft < x + width - 0.01 && extentRight > x + 0.01;
        }

        // The span a zone blocks within the column `[x, x + width]` across `top..bottom`: its
        // horizontal extent, widened to the column edge on the side given by `Side` (for
        // `Largest`, toward the edge on the side with the wider remaining gap). An extent that
        // doesn't overlap the column is returned as is.
        private static (double Left, double Right) InteriorSpan(in WrapZone zone, double x, double width, double top, double bottom)
        {
            double columnRight = x + width;
            (double left, double right) = zone.HorizontalExtent(top, bottom);
            // Only an extent that overlaps the column is widened. Widening one lying wholly
            // outside it would make it reach the column edge and wrongly block text.
            if (!(left < columnRight - 0.01 && right > x + 0.01))
                return (left, right);

            // These are the free gaps left of and right of the extent inside the column. For
            // `Largest`, text keeps the wider gap, and ties keep the left one. Example: with
            // column 0..100 and extent 30..50, the gaps are 30 and 50, so the zone blocks 0..50
            // and text keeps 50..100.
            double bandPadLeft = left - x, bandPadRight = columnRight - right;
            return zone.Side switch
            {
                FloatingWrapSide.Left => (left, columnRight),
                FloatingWrapSide.Right => (x, right),
                FloatingWrapSide.Largest => bandPadLeft >= bandPadRight ? (left, columnRight) : (x, right),
                _ => (left, right),
            };
        }

        // Whether a zone carrying a contour polygon collides with the band.
        public static bool BlockedByContour(IReadOnlyList<WrapZone> zones,
                                            IReadOnlyList<WrapZone>? extraZones,
                                            double x,
                                            double width,
                                            double top,
                                            double bottom)
        {
            foreach (WrapZone zone in zones)
                if (zone.Contour != null && Collides(in zone, x, width, top, bottom))
                    return true;
            if (extraZones != null)
                foreach (WrapZone zone in extraZones)
                    if (zone.Contour != null && Collides(in zone, x, width, top, bottom))
                        return true;
            return false;
        }

        // Cuts the interior span of each zone colliding with the band out of `segments`, which
        // starts as the whole column `[x, x + width]` once the first colliding zone is met.
        private static void CollectInterferenceIntervals(
            IReadOnlyList<WrapZone> zones,
            double x,
            double width,
            double top,
            double bottom,
            ref List<(double From, double To)>? segments)
        {
            foreach (WrapZone zone in zones)
            {
                if (!Collides(in zone, x, width, top, bottom)) continue;
                if (segments == null)
                {
                    segments = [(x, x + width)];
                }

                (double zoneFrom, double zoneTo) = InteriorSpan(in zone, x, width, top, bottom);
                // Walks backwards so that removing a segment and inserting up to two pieces at the
                // same index never shifts a segment still to be visited. Example: cutting 30..50
                // out of 0..100 replaces it with 0..30 and 50..100.
                for (int i = segments.Count - 1; i >= 0; i--)
                {
                    (double from, double to) = segments[i];
                    // A zone that only touches a segment's edge leaves it whole, so a segment
                    // ending exactly where a zone starts survives.
                    if (zoneFrom >= to || zoneTo <= from) continue;

                    segments.RemoveAt(i);
                    if (zoneFrom > from) segments.Insert(i, (from, zoneFrom));
                    // When the left piece was inserted at i, the right piece goes after it, at i +
                    // 1, so the segments stay sorted left to right.
                    if (zoneTo < to) segments.Insert(zoneFrom > from ? i + 1 : i, (zoneTo, to));
                }
            }
        }
    }
}
