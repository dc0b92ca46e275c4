/*
 * Builds the highlight paths for one side of a comparison. It gathers the top-level changes and
 * the sub-changes nested inside moves, and drops matches and ignored changes. Each delete (left
 * side only), insert (right side only) or replace (both sides) becomes a filled polygon path,
 * colored through the colors provider. A region's stored outlines are used when present; otherwise
 * they are computed from the union of its rectangles. The finished paths are then merged so that
 * each page gets one path per distinct fill.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Drawing;
using Path = Lornetec.PDF.Common.Drawing.Path;
using Lornetec.PDF.Common.Exports;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.Compare.Changes;
using Lornetec.PDF.PDFium.Helpers;
using Lornetec.Utilities.NetStandard;


namespace Lornetec.PDF.Compare.Highlights
{
    public class HighlightPdfPathsBuilder
    {
        /// <summary>
        /// Passed as the second argument to the outline finder, which is only used when a region
        /// has no stored outlines.
        /// </summary>
        private const float CliffWidth = 100f;

        private readonly PdfExportColorsProvider _fillSettingsProvider;

        /// <summary>
        ///     Force to use vanilla export (simple red and green highlight).
        ///     If no, used rich highlight styles
        /// </summary>
        private readonly bool _forceVanillaExport;

        /// <summary>
        /// A null customColors is allowed: the provider then falls back to its default palette for
        /// every kind.
        /// </summary>
        public static HighlightPdfPathsBuilder From(Colors customColors, bool forceVanillaExport = false)
        {
            return new HighlightPdfPathsBuilder(new PdfExportColorsProvider(customColors), forceVanillaExport);
        }

        private HighlightPdfPathsBuilder(PdfExportColorsProvider fillSettingsProvider, bool forceVanillaExport)
        {
            _fillSettingsProvider = fillSettingsProvider;
            _forceVanillaExport = forceVanillaExport;
        }

        public IEnumerable<PdfHighlightPath> BuildExportData(ChangeSet changeSet, Side side)
        {

            var paths = new List<PdfHighlightPath>();
            // Each move's SubChanges values are sequences, so the second SelectMany flattens them
            // into single changes. The query is lazy and only runs in the loop below.
            var changes = changeSet.Changes.Concat(changeSet.Moves.SelectMany(move =>
                    move.SubChanges.Values.SelectMany(v => v)))
                .Where(ch =>
                    ch.Kind != Change.ChangeKind.Match
                    && ch.Kind != Change.ChangeKind.IgnoredChange
                );
            foreach (var change in changes)
            {
                // Kinds other than Delete, Insert and Replace add nothing. Delete only draws on
                // the left side and Insert only on the right, while Replace draws its matching
                // half on whichever side is asked for.
                switch (change.Kind)
                {
                    case Change.ChangeKind.Delete:
                        if (side == Side.Left)
                        {
                            paths.Add(BuildDeleteHighlightPath(change));
                        }

                        break;
                    case Change.ChangeKind.Insert:
                        if (side == Side.Right)
                        {
                            paths.Add(BuildInsertHighlightPath(change));
                        }

                        break;
                    case Change.ChangeKind.Replace:
                        if (side == Side.Left)
                        {
                            var replaceDelete = BuildReplaceDeleteHighlightPath(change);
                            paths.Add(replaceDelete);
                        }
                        else if (side == Side.Right)
                        {
                            var replaceInsert = BuildReplaceInsertHighlightPath(change);
                            paths.Add(replaceInsert);
                        }

                        break;
                }
            }

            // The per-change paths are merged before they are returned, so callers never receive
            // the unmerged list.
            return PathsFromDifferentPagesAndPathSettings(paths);
        }

        /// <summary>
        /// Groups paths by page, then by Fill equality, and yields one combined path per group
        /// holding all of the group's subpaths. For example, three paths on page 0, two with a red
        /// fill and one with a green fill, come out as two paths. The result is produced lazily.
        /// </summary>
        private static IEnumerable<PdfHighlightPath> PathsFromDifferentPagesAndPathSettings(
            IEnumerable<PdfHighlightPath> paths)
        {
            var pathsByPageIndex = paths.GroupBy(x => x.PageIndex);

            foreach (var pathsWithSamePageIndey in pathsByPageIndex)
            {
                var pathsWithSameSettings = pathsWithSamePageIndey.GroupBy(p => p.Path.Fill);

                foreach (var pathsGroup in pathsWithSameSettings)
                {
                    // Stroke and blend mode are copied from the first path only. Every path built
                    // in this class uses no stroke and Multiply, so the merge does not change
                    // them.
                    var basePath = pathsGroup.First().Path;
                    var changePath =
                        Path.New(basePath.Fill, basePath.Stroke, basePath.BlendMode)
                            .Add(pathsGroup.SelectMany(p => p.Path.Subpaths));
                    yield return new PdfHighlightPath(pathsWithSamePageIndey.Key, changePath);
                }
            }
        }

        private PdfHighlightPath BuildDeleteHighlightPath(Change c)
        {
            return BuildPdfHighlightPath(c.LeftRegion, GetChangeHighlightKind(c));
        }

        private PdfHighlightPath BuildInsertHighlightPath(Change c)
        {
            return BuildPdfHighlightPath(c.RightRegion, GetChangeHighlightKind(c));
        }

        /// <summary>
        /// Only called for Delete and Insert changes; any kind that is not Delete maps to Insert or
        /// MoveTo.
        /// </summary>
        private ExportHighlightKind GetChangeHighlightKind(Change c)
        {
            if (c.IsMoveLinkedDelIns && !_forceVanillaExport)
            {
                return c.Kind == Change.ChangeKind.Delete
                    ? ExportHighlightKind.MoveFrom
                    : ExportHighlightKind.MoveTo;
            }

            return c.Kind == Change.ChangeKind.Delete ? ExportHighlightKind.Delete : ExportHighlightKind.Insert;
        }

        private PdfHighlightPath BuildReplaceDeleteHighlightPath(Change c)
        {
            return BuildPdfHighlightPath(c.LeftRegion, ExportHighlightKind.ReplaceDelete);
        }

        private PdfHighlightPath BuildReplaceInsertHighlightPath(Change c)
        {
            return BuildPdfHighlightPath(c.RightRegion, ExportHighlightKind.ReplaceInsert);
        }

        private PdfHighlightPath BuildPdfHighlightPath(RegionInformation c, ExportHighlightKind kind)
        {
            var fillSettings = _fillSettingsProvider.ResolveHighlightsColor(kind);

            var strokeSettings = StrokeSettings.None;
            var path = Path.New(fillSettings, strokeSettings, BlendMode.Multiply);
            // Prefers the precomputed RegionOutlines. Otherwise the region's rectangles are
            // unioned into outlines, and each outline's points are wrapped as PathInformation.
            var outline = c.RegionOutlines ?? RectangleToOutlineConverter.FindOutlineFromUnionOfRectangle(
                c.Rectangles.Select(r => r.ToRectangle()).ToArray(), CliffWidth).Select(PathInformation.FromPoints)
                .ToArray();
            foreach (var pathInformation in outline)
            {
                // Each outline becomes one polygon subpath; the path returned by Add is kept for
                // the next iteration.
                var subPath = SubpathBuilder.CreatePolygonThroughPoints(pathInformation.ToPoints());
                path = path.Add(subPath);
            }

            return new PdfHighlightPath(c.PageIndex, path);
        }
    }
}
