/*
 * Turns a comparison change set into highlight paths for the left and right documents. Convert
 * gathers the top-level changes plus every sub-change of each move, drops matches and ignored
 * changes, and maps each remaining change by its kind to a left path, a right path or both. Each
 * path takes a fill that the color provider resolves for its highlight kind, and subpaths built
 * from the region's outlines. Paths on each side are then merged so that one path remains per page
 * and fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Drawing;
using Path = Lornetec.PDF.Common.Drawing.Path;
using Lornetec.PDF.Common.Exports;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.Compare.Changes;
using Lornetec.PDF.PDFium.Helpers;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Compare.Highlights
{
    public class ChangesToPdfHighlightPathsConverter
    {
        private readonly PdfExportColorsProvider _fillSettingsProvider;
        /// <summary>
        /// When true, move-linked deletes and inserts get the plain delete and insert colors
        /// instead of the move colors.
        /// </summary>
        private readonly bool _forceVanillaExport;

        public ChangesToPdfHighlightPathsConverter(PdfExportColorsProvider fillSettingsProvider, bool forceVanillaExport)
        {
            _fillSettingsProvider = fillSettingsProvider;
            _forceVanillaExport = forceVanillaExport;
        }

        public PdfHighlightPathsSet Convert(ChangeSet changeSet)
        {
            // Sub-changes are flattened from the values of each move's SubChanges and come after
            // the top-level changes.
            var changes = changeSet.Changes.Concat(changeSet.Moves.SelectMany(move => move.SubChanges.Values.SelectMany(v => v)));
            var leftPaths = new List<PdfHighlightPath>();
            var rightPaths = new List<PdfHighlightPath>();
            changes.Where(ch => ch.Kind != Change.ChangeKind.Match)
                .Where(ch => ch.Kind != Change.ChangeKind.IgnoredChange)
                    .Select(CreatePairOfPaths)
                    .ForEach(pair =>
                    {
                        if (pair.Item1 is not null)
                        {
                            leftPaths.Add(pair.Item1);
                        }

                        if (pair.Item2 is not null)
                        {
                            rightPaths.Add(pair.Item2);
                        }
                    });
            // GroupedPath is lazy, so ToArray runs the grouping here, once for each side.
            return new(GroupedPath(leftPaths).ToArray(), GroupedPath(rightPaths).ToArray());
        }

        /// <summary>
        /// Delete fills only the left slot, Insert only the right, and Replace fills both. Any
        /// other kind that gets past Convert's filter throws ArgumentException.
        /// </summary>
        private Tuple<PdfHighlightPath, PdfHighlightPath> CreatePairOfPaths(Change c)
        {
            return c.Kind switch
            {
                Change.ChangeKind.Delete => new Tuple<PdfHighlightPath, PdfHighlightPath>(CreateLeftPath(c), null),
                Change.ChangeKind.Insert => new Tuple<PdfHighlightPath, PdfHighlightPath>(null, CreateRightPath(c)),
                Change.ChangeKind.Replace => new Tuple<PdfHighlightPath, PdfHighlightPath>(CreateOldPath(c), CreateNewPath(c)),
                _ => throw new ArgumentException("Unknown change kind")
            };
        }

        private PdfHighlightPath CreateLeftPath(Change c)
        {
            return CreatePath(c.LeftRegion, GetHighlightColorKind(c));
        }

        private PdfHighlightPath CreateRightPath(Change c)
        {
            return CreatePath(c.RightRegion, GetHighlightColorKind(c));
        }

        /// <summary>
        /// This is called only for Delete and Insert changes, so every non-Delete kind counts as an
        /// insert. For example, a move-linked Insert gives MoveTo, or Insert when vanilla export is
        /// forced.
        /// </summary>
        private ExportHighlightKind GetHighlightColorKind(Change c)
        {
            if (c.IsMoveLinkedDelIns && !_forceVanillaExport)
            {
                return c.Kind switch
                {
                    Change.ChangeKind.Delete => ExportHighlightKind.MoveFrom,
                    _ => ExportHighlightKind.MoveTo
                };
            }
            else
            {
                return c.Kind switch
                {
                    Change.ChangeKind.Delete => ExportHighlightKind.Delete,
                    _ => ExportHighlightKind.Insert
                };
            }
        }

        /// <summary>
        /// Both halves of a Replace use the replace-specific kinds, whatever the move linkage or
        /// vanilla flag.
        /// </summary>
        private PdfHighlightPath CreateOldPath(Change c)
        {
            return CreatePath(c.LeftRegion, ExportHighlightKind.ReplaceDelete);
        }

        private PdfHighlightPath CreateNewPath(Change c)
        {
            return CreatePath(c.RightRegion, ExportHighlightKind.ReplaceInsert);
        }

        private PdfHighlightPath CreatePath(
            RegionInformation c,
            ExportHighlightKind kind)
        {
            FillSettings fill = _fillSettingsProvider.ResolveHighlightsColor(kind);
            StrokeSettings stroke = StrokeSettings.None;
            BlendMode blendMode = BlendMode.Multiply;
            Path path = Path.New(
                fill,
                stroke,
                blendMode);
            // Precomputed outlines are used when present. Otherwise the outline is derived from
            // the union of the region's rectangles.
            var outlines = c.RegionOutlines;
            if (outlines == null)
            {
                outlines = RectangleToOutlineConverter
                          .FindOutlineFromUnionOfRectangle(c.Rectangles.Select(r => r.ToRectangle()).ToArray(), 100f)
                          .Select(PathInformation.FromPoints)
                          .ToArray();
            }

            // Each outline becomes one polygon subpath. The result of Add is reassigned, so the
            // returned path is the one that carries the subpaths.
            foreach (PathInformation outline in outlines)
            {
                Subpath hullForBlock = SubpathBuilder.CreatePolygonThroughPoints(outline.ToPoints());
                path = path.Add(hullForBlock);
            }

            return new PdfHighlightPath(c.PageIndex, path);
        }

        /// <summary>
        /// Groups by page index, then by fill within each page, and yields one path per group
        /// holding all of the group's subpaths. Stroke and blend mode are taken from the group's
        /// first path, and groups come out in the order their first member appeared.
        /// </summary>
        private static IEnumerable<PdfHighlightPath> GroupedPath(IEnumerable<PdfHighlightPath> paths)
        {
            IEnumerable<IGrouping<int, PdfHighlightPath>> pageGroups = paths.GroupBy((PdfHighlightPath x) => x.PageIndex);
            foreach (IGrouping<int, PdfHighlightPath> pageGroup in pageGroups)
            {
                IEnumerable<IGrouping<FillSettings, PdfHighlightPath>> fillGroups = pageGroup.GroupBy((PdfHighlightPath p) => p.Path.Fill);
                foreach (IGrouping<FillSettings, PdfHighlightPath> fillGroup in fillGroups)
                {
                    Path firstPath = fillGroup.First().Path;
                    Path mergedPath = Path.New(firstPath.Fill, firstPath.Stroke, firstPath.BlendMode).Add(fillGroup.SelectMany((PdfHighlightPath p) => p.Path.Subpaths));
                    yield return new PdfHighlightPath(pageGroup.Key, mergedPath);
                }
            }
        }
    }
}
