/*
 * Turns a comparison's change set into side-by-side PDF export data: highlight paths and change
 * anchors for each side, plus page pairs taken from the scroll map. The static factory wraps the
 * caller's colors in a provider, and every highlight path later asks that provider for its fill.
 * BuildExportData flattens the changes and sends each one to the left side, the right side or
 * both, depending on its kind. It then merges the collected paths by page and fill, so each page
 * carries one path per color. The vanilla flag only decides whether move-linked deletions and
 * insertions get move colors or plain delete and insert colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.Common.Exports;
using Lornetec.PDF.Compare;
using Lornetec.PDF.Compare.Changes;
using Lornetec.PDF.Compare.Highlights;
using Lornetec.PDF.Compare.ScrollAlignment;
using Lornetec.PDF.PDFium.Helpers;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.ExportComparisonAsPdf;

public class SideBySideExportDataBuilder
{
    public static SideBySideExportDataBuilder From(Colors customColors, bool forceVanillaExport = false)
    {
        var highlightsColorProvider = new PdfExportColorsProvider(customColors);
        return new SideBySideExportDataBuilder(highlightsColorProvider, forceVanillaExport);
    }

    private readonly PdfExportColorsProvider _fillSettingsProvider;
    private readonly bool _forceVanillaExport;

    private SideBySideExportDataBuilder(PdfExportColorsProvider fillSettingsProvider, bool forceVanillaExport)
    {
        _fillSettingsProvider = fillSettingsProvider;
        _forceVanillaExport = forceVanillaExport;
    }

    public HighlightPdfExportData BuildExportData(ChangeSet changeSet, ScrollMap scrollMap)
    {
        var leftPaths = new List<PdfHighlightPath>();
        var rightPaths = new List<PdfHighlightPath>();
        var leftAnchors = new List<ChangeAnchor>();
        var rightAnchors = new List<ChangeAnchor>();
        // The sub-changes of every move are flattened in beside the top-level changes, and Match
        // and Move entries are dropped. The remaining changes are numbered in this order, so a
        // replacement's left and right anchors share one index.
        var allChanges = changeSet.Changes
            .Concat(changeSet.Moves.SelectMany(move => move.SubChanges.Values.SelectMany(v => v)))
            .Where(ch => (ch.Kind != Change.ChangeKind.Match) && (ch.Kind != Change.ChangeKind.Move))
            .SelectWithIndex();

        foreach (var (change, index) in allChanges)
        {
            // Computed for every change but used only by the Delete and Insert branches; Replace
            // anchors use fixed Delete and Insert kinds.
            var highlightKind = DetermineExportHighlightKind(change);

            switch (change.Kind)
            {
                case Change.ChangeKind.Delete:
                    leftPaths.Add(ToPdfPath(change));
                    leftAnchors.Add(CreateAnchor(index, change.LeftRegion, highlightKind, change.EffectiveLeftText));
                    break;

                case Change.ChangeKind.Insert:
                    rightPaths.Add(ToRightPdfPath(change));
                    rightAnchors.Add(CreateAnchor(index, change.RightRegion, highlightKind, change.EffectiveRightText));
                    break;

                // A replacement is highlighted on both sides with the dedicated replace colors,
                // while its anchors still report Delete on the left and Insert on the right.
                case Change.ChangeKind.Replace:
                    var leftModified = ToLeftModifiedPdfPath(change);
                    leftPaths.Add(leftModified);
                    leftAnchors.Add(CreateAnchor(index, change.LeftRegion, ExportHighlightKind.Delete, change.EffectiveLeftText));

                    var rightModified = ToRightModifiedPdfPath(change);
                    rightPaths.Add(rightModified); 
                    rightAnchors.Add(CreateAnchor(index, change.RightRegion, ExportHighlightKind.Insert, change.EffectiveRightText));
                    break;

                // Match and Move were filtered out above, so any other kind ends the whole build
                // with an exception.
                default:
                    throw new ArgumentException("Unknown change kind");
            }
        }

        // Paths are merged only after every change has been routed, so a page's highlights from
        // different changes end up in the same path when their fills are equal.
        var mergedLeftPaths = MergePathsByPageAndColor(leftPaths).ToList();
        var mergedRightPaths = MergePathsByPageAndColor(rightPaths).ToList();
        var pagePairs = PagePairGenerator.GeneratePagePairList(scrollMap);

        return new HighlightPdfExportData(mergedLeftPaths, mergedRightPaths, leftAnchors, rightAnchors, pagePairs);
    }

    /// <summary>
    /// Groups by page, then by equal Fill values, and fuses each group into one path holding all
    /// its subpaths, with stroke and blend mode taken from the group's first path. For example,
    /// three paths on page 2, two sharing a fill and one with another fill, become two paths.
    /// </summary>
    private static IEnumerable<PdfHighlightPath> MergePathsByPageAndColor(IEnumerable<PdfHighlightPath> paths)
    {
        return paths.GroupBy(x => x.PageIndex).SelectMany(group =>
            group.GroupBy(p => p.Path.Fill).Select(byColorGroup =>
            {
                var firstPath = byColorGroup.First();
                var firstPathDesign = firstPath.Path;
                
                var mergedPath = Path.New(firstPathDesign.Fill, firstPathDesign.Stroke, firstPathDesign.BlendMode)
                    .Add(byColorGroup.SelectMany(p => p.Path.Subpaths));
                
                return new PdfHighlightPath(group.Key, mergedPath);
            }));
    }

    private PdfHighlightPath ToPdfPath(Change change)
    {
        var exportedHighlightKind = DetermineExportHighlightKind(change);
        return CreateSimpleHighlightPath(change.LeftRegion, exportedHighlightKind);
    }

    private PdfHighlightPath ToRightPdfPath(Change change)
    {
        var exportedHighlightKind = DetermineExportHighlightKind(change);
        return CreateSimpleHighlightPath(change.RightRegion, exportedHighlightKind);
    }

    private PdfHighlightPath ToRightModifiedPdfPath(Change change)
    {
        return CreateSimpleHighlightPath(change.RightRegion, ExportHighlightKind.ReplaceInsert);
    }
    
    /// <summary>
    /// Move-linked changes become MoveFrom when they are deletions and MoveTo otherwise, unless the
    /// vanilla flag is set. Every non-Delete kind falls into the insert branch.
    /// </summary>
    private ExportHighlightKind DetermineExportHighlightKind(Change change)
    {
        if (change.IsMoveLinkedDelIns && !_forceVanillaExport)
        {
            return change.Kind == Change.ChangeKind.Delete
                ? ExportHighlightKind.MoveFrom
                : ExportHighlightKind.MoveTo;
        }

        return change.Kind == Change.ChangeKind.Delete
            ? ExportHighlightKind.Delete
            : ExportHighlightKind.Insert;
    }

    private PdfHighlightPath ToLeftModifiedPdfPath(Change change)
    {
        return CreateSimpleHighlightPath(change.LeftRegion, ExportHighlightKind.ReplaceDelete);
    }

    private PdfHighlightPath CreateSimpleHighlightPath(RegionInformation regionInfo, ExportHighlightKind exportHighlightKind)
    {
        var fillSettings = _fillSettingsProvider.ResolveHighlightsColor(exportHighlightKind);
        // Highlights have no stroke and use the multiply blend for their fill.
        var strokeSettings = StrokeSettings.None;
        var blendMode = BlendMode.Multiply;
        var emptyPath = Path.New(fillSettings, strokeSettings, blendMode);

        // Stored outlines take priority. Only when RegionOutlines is null is an outline derived
        // from the union of the region's rectangles, with 100 passed as the converter's epsilon.
        const int epsilon = 100;
        var outline = regionInfo.RegionOutlines ??
                      RectangleToOutlineConverter
                          .FindOutlineFromUnionOfRectangle(regionInfo.Rectangles.Select(r => r.ToRectangle()).ToArray(), epsilon)
                          .Select(PathInformation.FromPoints)
                          .ToArray();

        // Each outline becomes one polygon subpath, and the loop keeps building on the path that
        // Add returns.
        foreach (var outlinePath in outline)
        {
            var subpath = SubpathBuilder.CreatePolygonThroughPoints(outlinePath.ToPoints());
            emptyPath = emptyPath.Add(subpath);
        }

        return new PdfHighlightPath(regionInfo.PageIndex, emptyPath);
    }

    /// <summary>
    /// The anchor's Top is the smallest rectangle Top, so Tops of 120 and 80 give 80. A region
    /// without rectangles is anchored at Top 0.
    /// </summary>
    private static ChangeAnchor CreateAnchor(int changeIndex, RegionInformation region, ExportHighlightKind kind, string? text)
    {
        var rects = region.Rectangles.Select(r => r.ToRectangle()).ToArray();
        if (rects.Length == 0)
            return new ChangeAnchor(changeIndex, region.PageIndex, Top: 0, kind, text);

        var minY = rects.Min(r => r.Top);
        return new ChangeAnchor(changeIndex, region.PageIndex, minY, kind, text);
    }
}
