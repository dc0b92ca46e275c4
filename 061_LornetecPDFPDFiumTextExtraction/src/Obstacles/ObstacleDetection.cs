/*
 * Finds the lines and thin filled bars on a PDF page that can act as separators between pieces of
 * text, and collects filled rectangles as backgrounds. IdentifyShapeObstaclesOnPage produces raw
 * horizontal and vertical obstacles plus an ordered background list. MergeObstacles then joins
 * nearby obstacles of the same colour. FilterInvisibleObstacles uses that same background list to
 * drop obstacles whose colour blends into what lies on both sides of them. Every size tolerance is
 * 4 divided by the page's A4 size ratio, so thresholds shrink on pages with a larger ratio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.DataStructures;
using Lornetec.Utilities.NetStandard.Extensions;
using Color = System.Drawing.Color;

namespace Lornetec.PDF.PDFiumTextExtraction.Obstacles
{
    public static class ObstacleDetection
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ObstacleDetection));
        /// <summary>
        /// Read once when the type is first used, so changing the environment variable later has no
        /// effect; only the exact value "1" turns logging on.
        /// </summary>
        private static readonly bool DebugLogging = Environment.GetEnvironmentVariable("LORNETEC_OBSTACLE_DEBUG") == "1";

        public static (HorizontalAndVerticalObstacles Obstacles, List<(Rectangle Rectangle, Color Color)> Backgrounds)
            IdentifyShapeObstaclesOnPage(PDFiumDocument.Page page, Rectangle textBounds)
        {
            List<HorizontalObstacle> horizontalObstacles = new List<HorizontalObstacle>();
            List<VerticalObstacle> verticalObstacles = new List<VerticalObstacle>();
            // With a ratio of 1 the threshold is 4; with a ratio of 2 it drops to 2, so larger
            // pages accept proportionally thinner bars and shorter lines.
            double pageSizeRatio = page.PageSize.A4PageSizeRatio();
            var sizeThreshold = 4.0 / pageSizeRatio;

            var backgrounds = new List<(Rectangle Rectangle, Color Color)>();

#pragma warning disable CS0162
            if (DebugLogging)
                log.Debug($"[ObstacleDetection] Page {page.PageIndex}: pageSizeRatio={pageSizeRatio:F4}, sizeThreshold={sizeThreshold:F2}, textBounds={textBounds}");
#pragma warning restore CS0162

            // With no text area nothing can be obstructed, so no path is read at all and the
            // background list is also returned empty.
            if (textBounds == null)
                return (new HorizontalAndVerticalObstacles(horizontalObstacles, verticalObstacles), backgrounds);

            // Counters for debug
            int debugTotalPaths = 0, debugTotalSubPaths = 0;
            int debugHorizontalRects = 0, debugVerticalRects = 0, debugLineSegments = 0;
            int debugUnmatchedShapes = 0, debugTooManySegments = 0, debugNotAxisAligned = 0;
            int debugRejectedNotInBounds = 0, debugRejectedTooShort = 0, debugRejectedNoIntersect = 0;

            // Each path is first mined for backgrounds and then, if it is stroked or filled, each
            // of its subpaths is classified as a horizontal bar, a vertical bar, a small
            // axis-aligned outline whose individual edges are tested, or an unmatched shape.
            foreach (var path in TextExtractionHelper.GetPathsOnPageAccountingForPageRotation(page))
            {
                debugTotalPaths++;
                // Collect solid-fill rectangles (table cell backgrounds)
                if (path.Fill != null)
                {
                    // Runs before the stroke/fill check so every filled path contributes
                    // backgrounds. Each axis-aligned rectangle subpath wider and taller than the
                    // threshold is appended, and list order matters: a later entry is treated as
                    // drawn on top when backgrounds overlap.
                    backgrounds.AddRange(path.Subpaths
                        .Where(subPath => subPath.IsAxisAlignedRectangle && subPath.Bounds.Width > sizeThreshold && subPath.Bounds.Height > sizeThreshold)
                        .Select(subPath => (subPath.Bounds, path.Fill?.Color ?? Color.White)));
                }

                if (path.Stroke == StrokeSettings.None && path.Fill == null)
                    continue;

                // The stroke colour takes precedence whenever Stroke is non-null; the fill colour
                // is used only when Stroke is null.
                var pathColor = path.Stroke?.Color ?? path.Fill.Color;
                foreach (var subPath in path.Subpaths)
                {
                    debugTotalSubPaths++;
                    var subPathBounds = subPath.Bounds;

                    // A thin wide bar: height under the threshold, width over it and more than
                    // four times the height. With a threshold of 4, bounds of 100 by 1 qualify,
                    // while 3 by 0.5 does not and falls through to later branches. A lone
                    // horizontal line has zero height, so it is caught here rather than in the
                    // segment branch.
                    if (subPathBounds.Height < sizeThreshold && subPathBounds.Width > sizeThreshold && subPathBounds.Width > 4 * subPathBounds.Height)
                    {
                        debugHorizontalRects++;
                        // Only bars touching the text area matter; a bar wholly outside it cannot
                        // separate any text.
                        if (subPathBounds.Intersects(textBounds))
                        {
                            // The obstacle is collapsed to a line at the bar's vertical midpoint,
                            // spanning the bar's full width.
                            horizontalObstacles.Add(new HorizontalObstacle(0.5 * (subPathBounds.Top + subPathBounds.Bottom), subPathBounds.Left, subPathBounds.Right, pathColor));
#pragma warning disable CS0162
                            if (DebugLogging)
                                log.Debug($"  [HorizRect] Y={0.5 * (subPathBounds.Top + subPathBounds.Bottom):F1} X=[{subPathBounds.Left:F1}..{subPathBounds.Right:F1}] W={subPathBounds.Width:F1} H={subPathBounds.Height:F1} color={pathColor}");
#pragma warning restore CS0162
                        }
                        else
                        {
                            debugRejectedNoIntersect++;
#pragma warning disable CS0162
                            if (DebugLogging)
                                log.Debug($"  [HorizRect REJECTED no-intersect] bounds={subPathBounds} vs textBounds={textBounds}");
#pragma warning restore CS0162
                        }
                    }
                    else if (subPathBounds.Width < sizeThreshold && subPathBounds.Height > sizeThreshold && subPathBounds.Height > 4 * subPathBounds.Width)
                    {
                        debugVerticalRects++;
                        if (subPathBounds.Intersects(textBounds))
                        {
                            verticalObstacles.Add(new VerticalObstacle(0.5 * (subPathBounds.Left + subPathBounds.Right), subPathBounds.Top, subPathBounds.Bottom, pathColor));
#pragma warning disable CS0162
                            if (DebugLogging)
                                log.Debug($"  [VertRect] X={0.5 * (subPathBounds.Left + subPathBounds.Right):F1} Y=[{subPathBounds.Top:F1}..{subPathBounds.Bottom:F1}] W={subPathBounds.Width:F1} H={subPathBounds.Height:F1}");
#pragma warning restore CS0162
                        }
                        else
                        {
                            debugRejectedNoIntersect++;
                        }
                    }
                    else if (subPath.Length <= 6 && subPath.AllSegmentsAreAxisAligned)
                    {
                        foreach (var segment in subPath)
                        {
                            if (segment is Segment.Line lineSegment)
                            {
                                if (lineSegment.IsHorizontal)
                                {
                                    var y = lineSegment.Start.Y;
                                    // The check is inclusive and requires Top not to exceed
                                    // Bottom, so a line lying exactly on the text area's top or
                                    // bottom edge is still kept.
                                    if (!(textBounds.Top <= y && y <= textBounds.Bottom))
                                    {
                                        debugRejectedNotInBounds++;
                                        continue;
                                    }

                                    // Ordering the endpoints makes StartX no greater than EndX
                                    // whatever direction the segment was drawn in, which the merge
                                    // step relies on when comparing gaps.
                                    var startX = Math.Min(lineSegment.Start.X, lineSegment.End.X);
                                    var endX = Math.Max(lineSegment.Start.X, lineSegment.End.X);

                                    // Edges shorter than the threshold are too small to separate
                                    // text, e.g. a 3-unit tick when the threshold is 4.
                                    if (Math.Abs(startX - endX) < sizeThreshold)
                                    {
                                        debugRejectedTooShort++;
                                        continue;
                                    }

                                    debugLineSegments++;
                                    horizontalObstacles.Add(new HorizontalObstacle(y, startX, endX, pathColor));
#pragma warning disable CS0162
                                    if (DebugLogging)
                                        log.Debug($"  [HorizLine] Y={y:F1} X=[{startX:F1}..{endX:F1}] len={endX - startX:F1}");
#pragma warning restore CS0162
                                }
                                else
                                {
                                    // Every segment here is axis-aligned, so a non-horizontal line
                                    // is treated as vertical and its start X serves as its
                                    // position.
                                    var x = lineSegment.Start.X;
                                    if (!(textBounds.Left <= x && x <= textBounds.Right))
                                    {
                                        debugRejectedNotInBounds++;
                                        continue;
                                    }

                                    var startY = Math.Min(lineSegment.Start.Y, lineSegment.End.Y);
                                    var endY = Math.Max(lineSegment.Start.Y, lineSegment.End.Y);
                                    if (Math.Abs(startY - endY) < sizeThreshold)
                                    {
                                        debugRejectedTooShort++;
                                        continue;
                                    }

                                    debugLineSegments++;
                                    verticalObstacles.Add(new VerticalObstacle(x, startY, endY, pathColor));
#pragma warning disable CS0162
                                    if (DebugLogging)
                                        log.Debug($"  [VertLine] X={x:F1} Y=[{startY:F1}..{endY:F1}] len={endY - startY:F1}");
#pragma warning restore CS0162
                                }
                            }
                        }
                    }
                    else
                    {
                        // Unmatched shape — log why
                        debugUnmatchedShapes++;
                        // These counters only feed the debug summary; an unmatched subpath
                        // contributes no obstacle.
                        if (subPath.Length > 6)
                            debugTooManySegments++;
                        else if (!subPath.AllSegmentsAreAxisAligned)
                            debugNotAxisAligned++;
#pragma warning disable CS0162
                        if (DebugLogging)
                        {
                            // Only shapes larger than the threshold in some direction are logged,
                            // keeping tiny glyph-like fragments out of the debug output.
                            if (subPathBounds.Width > sizeThreshold || subPathBounds.Height > sizeThreshold)
                            {
                                string reason = subPath.Length > 6 ? $"too-many-segments({subPath.Length})" : !subPath.AllSegmentsAreAxisAligned ? "not-axis-aligned" : $"rect-dims(W={subPathBounds.Width:F2},H={subPathBounds.Height:F2})";
                                log.Debug($"  [UNMATCHED] reason={reason} bounds={subPathBounds} segments={subPath.Length} axisAligned={subPath.AllSegmentsAreAxisAligned} color={pathColor}");
                            }
                        }
#pragma warning restore CS0162
                    }
                }
            }

#pragma warning disable CS0162
            if (DebugLogging)
                log.Debug($"[ObstacleDetection] Page {page.PageIndex} SUMMARY: " +
                    $"paths={debugTotalPaths} subPaths={debugTotalSubPaths} | " +
                    $"detected: horizRect={debugHorizontalRects} vertRect={debugVerticalRects} lineSegment={debugLineSegments} | " +
                    $"result: horiz={horizontalObstacles.Count} vert={verticalObstacles.Count} | " +
                    $"rejected: noIntersect={debugRejectedNoIntersect} outsideBounds={debugRejectedNotInBounds} tooShort={debugRejectedTooShort} | " +
                    $"unmatched: total={debugUnmatchedShapes} tooManySegs={debugTooManySegments} notAxisAligned={debugNotAxisAligned} | " +
                    $"backgrounds={backgrounds.Count}");
#pragma warning restore CS0162

            // Obstacles are returned unmerged, so overlapping or touching pieces of one visual
            // rule still appear separately here.
            return (new HorizontalAndVerticalObstacles(horizontalObstacles, verticalObstacles), backgrounds);
        }

        public static HorizontalAndVerticalObstacles MergeObstacles(HorizontalAndVerticalObstacles obstacles, PDFiumDocument.Page page)
        {
            // Each direction is merged independently and materialised with ToList, so the deferred
            // merge queries run exactly once.
            var merged = new HorizontalAndVerticalObstacles(
                MergeObstacles(obstacles.HorizontalObstacles, page).ToList(),
                MergeObstacles(obstacles.VerticalObstacles, page).ToList());
#pragma warning disable CS0162
            if (DebugLogging)
                log.Debug($"[ObstacleDetection] Page {page.PageIndex} MERGE: " +
                    $"horiz {obstacles.HorizontalObstacles.Count}→{merged.HorizontalObstacles.Count}, " +
                    $"vert {obstacles.VerticalObstacles.Count}→{merged.VerticalObstacles.Count}");
#pragma warning restore CS0162
            return merged;
        }

        public static IEnumerable<HorizontalObstacle> MergeObstacles(IEnumerable<HorizontalObstacle> obstacles, PDFiumDocument.Page page)
        {
            var pageSizeRatio = page.PageSize.A4PageSizeRatio();
            var horizontalLineSpacingToleranceFactor = 4.0 / pageSizeRatio;

            // Obstacles sorted by Y are grouped by Split, whose predicate is true between
            // neighbours more than the tolerance apart or differing in ARGB, so each group holds a
            // single colour. Within a group, runs ordered by StartX stay together while each gap
            // to the previous EndX is within tolerance. With tolerance 4, y=100 x[0..50] and y=102
            // x[52..120] in the same colour merge into y=101 x[0..120]. Because gaps are compared
            // between neighbours, a chain of lines each 3 apart merges across a larger total span.
            return obstacles.OrderBy(obstacle => obstacle.Y)
                .Split((previous, next) => (next.Y - previous.Y > horizontalLineSpacingToleranceFactor) || (next.Color.ToArgb() != previous.Color.ToArgb()))
                .SelectMany(alignedObstacleGroup =>
                    alignedObstacleGroup.OrderBy(obstacle => obstacle.StartX)
                        .Split((previous, next) => (next.StartX - previous.EndX > horizontalLineSpacingToleranceFactor))
                        .Select(obstaclesToCombine => new HorizontalObstacle(
                            obstaclesToCombine.Average(o => o.Y),
                            obstaclesToCombine.Min(o => o.StartX),
                            obstaclesToCombine.Max(o => o.EndX),
                            obstaclesToCombine.First().Color)));
        }

        /// <summary>
        /// Same procedure as the horizontal merge with the axes swapped: group by X and colour,
        /// then join runs along Y whose gaps stay within tolerance.
        /// </summary>
        public static IEnumerable<VerticalObstacle> MergeObstacles(IEnumerable<VerticalObstacle> obstacles, PDFiumDocument.Page page)
        {
            var pageSizeRatio = page.PageSize.A4PageSizeRatio();
            var verticalLineSpacingToleranceFactor = 4.0 / pageSizeRatio;

            return obstacles.OrderBy(obstacle => obstacle.X)
                .Split((previous, next) => (next.X - previous.X > verticalLineSpacingToleranceFactor) || (next.Color.ToArgb() != previous.Color.ToArgb()))
                .SelectMany(alignedObstacleGroup =>
                    alignedObstacleGroup.OrderBy(obstacle => obstacle.StartY)
                        .Split((previous, next) => (next.StartY - previous.EndY > verticalLineSpacingToleranceFactor))
                        .Select(obstaclesToCombine => new VerticalObstacle(
                            obstaclesToCombine.Average(o => o.X),
                            obstaclesToCombine.Min(o => o.StartY),
                            obstaclesToCombine.Max(o => o.EndY),
                            obstaclesToCombine.First().Color)));
        }

        /// <summary>
        /// Needs the background list produced alongside the obstacles; the tree's IDs are used as
        /// indices into that list, so the list must be the one the tree is built from.
        /// </summary>
        public static HorizontalAndVerticalObstacles FilterInvisibleObstacles(
            HorizontalAndVerticalObstacles obstacles, IReadOnlyList<(Rectangle Rectangle, Color Color)> backgrounds)
        {
            // With nothing to filter, the same instance is returned untouched and no search tree
            // is built.
            if (!obstacles.HorizontalObstacles.Any() && !obstacles.VerticalObstacles.Any())
                return obstacles;

            var backgroundTree = new RectangleSearchTree(backgrounds.Select(bg => bg.Rectangle.ToTuple()));

            var filteredHorizontal = new List<HorizontalObstacle>();
            var filteredVertical = new List<VerticalObstacle>();

            foreach (var obs in obstacles.HorizontalObstacles)
            {
                if (IsObstacleInvisible(obs, backgrounds, backgroundTree))
                {
#pragma warning disable CS0162
                    if (DebugLogging)
                        log.Debug($"  [INVISIBLE horiz] Y={obs.Y:F1} X=[{obs.StartX:F1}..{obs.EndX:F1}] color={obs.Color}");
#pragma warning restore CS0162
                }
                else
                {
                    filteredHorizontal.Add(obs);
                }
            }

            foreach (var obs in obstacles.VerticalObstacles)
            {
                if (IsObstacleInvisible(obs, backgrounds, backgroundTree))
                {
#pragma warning disable CS0162
                    if (DebugLogging)
                        log.Debug($"  [INVISIBLE vert] X={obs.X:F1} Y=[{obs.StartY:F1}..{obs.EndY:F1}] color={obs.Color}");
#pragma warning restore CS0162
                }
                else
                {
                    filteredVertical.Add(obs);
                }
            }
#pragma warning disable CS0162
            if (DebugLogging)
                log.Debug($"[ObstacleDetection] FILTER invisible: " +
                    $"horiz {obstacles.HorizontalObstacles.Count}→{filteredHorizontal.Count}, " +
                    $"vert {obstacles.VerticalObstacles.Count}→{filteredVertical.Count}");
#pragma warning restore CS0162

            // Obstacles keep their input order; only invisible ones are removed.
            return new HorizontalAndVerticalObstacles(filteredHorizontal.ToReadOnlyCollection(), filteredVertical.ToReadOnlyCollection());
        }

        /// <summary>
        /// An obstacle is invisible only if its colour blends in on both sides, so a line bordering
        /// a coloured cell on one side and white on the other is kept. Samples sit 3 units from the
        /// line at its midpoint, a fixed offset not scaled by page size. A horizontal obstacle at
        /// y=200 spanning x[100..300] is sampled at (200,197) and (200,203).
        /// </summary>
        private static bool IsObstacleInvisible<TObstacle>(
            TObstacle obstacle, IReadOnlyList<(Rectangle Rectangle, Color Color)> backgrounds, RectangleSearchTree backgroundTree)
            where TObstacle : IObstacle
        {
            var obstacleColor = obstacle.Color;

            // Sample the background on both sides of the obstacle
            if (obstacle is HorizontalObstacle hObs)
            {
                var midX = (hObs.StartX + hObs.EndX) / 2;
                var samplePointAbove = new Point(midX, hObs.Y - 3);
                var samplePointBelow = new Point(midX, hObs.Y + 3);
                return IsColorInvisibleAtPoint(samplePointAbove, obstacleColor, backgrounds, backgroundTree) &&
                       IsColorInvisibleAtPoint(samplePointBelow, obstacleColor, backgrounds, backgroundTree);
            }

            if (obstacle is VerticalObstacle vObs)
            {
                var midY = (vObs.StartY + vObs.EndY) / 2;
                var samplePointLeft = new Point(vObs.X - 3, midY);
                var samplePointRight = new Point(vObs.X + 3, midY);
                return IsColorInvisibleAtPoint(samplePointLeft, obstacleColor, backgrounds, backgroundTree) &&
                       IsColorInvisibleAtPoint(samplePointRight, obstacleColor, backgrounds, backgroundTree);
            }

            // Only the two concrete obstacle types can be sampled; any other IObstacle
            // implementation throws.
            throw new ArgumentOutOfRangeException(nameof(obstacle), "unhandled obstacle type");
        }

        /// <summary>
        /// Checks if a color would be invisible at a given point.
        /// Returns true if the color matches or has very low contrast with the background at that point.
        /// Where no background covers the point, a white page is assumed.
        /// </summary>
        private static bool IsColorInvisibleAtPoint(
            Point samplePoint, Color obstacleColor,
            IReadOnlyList<(Rectangle Rectangle, Color Color)> backgrounds, RectangleSearchTree backgroundTree)
        {
            // Find the background (last/top one if multiple overlap)
            int maxId = -1;
            bool isInvisible = false;
            // Among all backgrounds covering the point, the one with the highest ID wins. Since
            // backgrounds were appended in path order, the latest-added fill decides the result,
            // and earlier results are overwritten as higher IDs appear.
            foreach (int backgroundId in backgroundTree.FindRectangles(samplePoint.X, samplePoint.Y))
            {
                if (backgroundId > maxId)
                {
                    maxId = backgroundId;
                    Color backgroundColor = backgrounds[backgroundId].Color;
                    // Check if the colors are the same or have very low contrast
                    // Use perceptual contrast with a low threshold to only filter truly invisible obstacles
                    isInvisible = obstacleColor.ToArgb() == backgroundColor.ToArgb() ||
                                  ColourUtils.Contrast(obstacleColor, backgroundColor) < 1.3;
                }
            }

            // If no background found at this point, compare against a white page
            if (maxId < 0)
            {
                // With no background at the point, the page is taken as white, so a white rule on
                // a bare page is filtered while a black one is kept.
                return obstacleColor.ToArgb() == Color.White.ToArgb() ||
                       ColourUtils.Contrast(obstacleColor, Color.White) < 1.3;
            }

            return isInvisible;
        }
    }
}
