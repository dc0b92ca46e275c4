/*
 * Draws vertical change bars onto a PDF from change-list data. Operations other than Match are
 * mapped to their tokens' page regions, which are grouped by page into vertical Top–Bottom ranges.
 * Separately, every token region on a page gives that page's left-to-right text extent. For each
 * changed page, the bar's x comes from that extent and the configured mark side, and one stroked
 * path is drawn as an overlay before saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornetec.Docx.ChangeList.Json.DTO;
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.Common.Settings;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Ranges;
using Path = Lornetec.PDF.Common.Drawing.Path;
using Range = Lornetec.Utilities.NetStandard.Ranges.Range;
using Rectangle = Lornetec.Docx.ChangeList.Models.Primitives.Rectangle;
using Point = Lornetec.PDF.Common.Primitives.Point;

namespace Lornetec.Docx.ChangeList;

public sealed class RevisionLinesDrawer(RedlineRevisedLineStyle revisedLineStyle)
{
    private readonly RedlineRevisedLineStyle revisedLineStyle = revisedLineStyle;

    /// <summary>
    /// Copies <paramref name="inputPdfFile"/> to <paramref name="outputPdfFile"/> with vertical revision
    /// lines drawn as an overlay on the pages that hold changes. The existing page content is left
    /// untouched; only the new lines are added on top.
    /// </summary>
    public void DrawRevisionLines(
        string inputPdfFile,
        string outputPdfFile,
        ChangeListData changeListData)
    {
        // Only pages with changed regions become keys here, so only those pages get lines.
        var regionsByPageNumber = GetRegionsByPageNumber(GetRegionsToSearchSimilarOperations(changeListData));
        var ySpansByPageNumber = GetYSpansByPageNumber(changeListData);

        using var doc = QPdfDoc.Load((FilePath)inputPdfFile);
        var overlay = QPdfOverlayBuilder.ForDocument(doc);

        foreach (int pageNumber in regionsByPageNumber.Keys)
        {
            float pageWidth = (float)overlay.Geometry(pageNumber).Width;
            // The extent dictionary covers the regions of every token, so each changed page is
            // expected to have an entry here.
            double lineX = GetCoordinatesFromMark(pageWidth, ySpansByPageNumber[pageNumber]);
            overlay.DrawPath(pageNumber, CreateRevisionLinesPath(regionsByPageNumber[pageNumber], lineX));
        }

        // Saving happens once, after every page's path is added; the stream and the loaded
        // document are both disposed when the method returns.
        using var stream = File.Create(outputPdfFile);
        doc.Save(stream);
    }

    private Path CreateRevisionLinesPath(IEnumerable<Range<double>> yRanges, double xCoord)
    {
        var path = Path.New(
            FillSettings.None,
            new StrokeSettings(
                revisedLineStyle.LineColor,
                lineWidth: 2));

        // Every range on the page shares the one x coordinate and the style's stroke color at
        // width 2, so each range becomes a separate vertical segment within a single path.
        foreach (var rect in yRanges)
        {
            path = path.AddLine(
                start: new Point(xCoord, rect.Start),
                end: new Point(xCoord, rect.End));
        }

        return path;
    }

    private static Dictionary<int, Range<double>> GetYSpansByPageNumber(ChangeListData c) =>
        c.DocumentTokens
            .SelectMany(t => t.Regions.EmptyIfNull())
            .ToList()
            .GroupBy(r => r.PageIndex)
            .ToDictionary(
                g => g.Key,
                g => GetHorizontalSpan(g.SelectMany(r => r.Rectangles)));

    private static Range<double> GetHorizontalSpan(IEnumerable<Rectangle> rects)
    {
        // Min and Max throw on an empty list, so each page group needs at least one rectangle.
        var list = rects.ToList();
        var min = list.Min(r => r.Left);
        var max = list.Max(r => r.Right);

        return Range.Create(min, max);
    }

    private static Dictionary<int, List<Range<double>>> GetRegionsByPageNumber(IList<Region> regions) =>
        regions
            .GroupBy(
                keySelector: t => t.PageIndex)
            .ToDictionary(
                keySelector: g => g.Key,
                elementSelector: g => g
                    .SelectMany(r => r.Rectangles.Select(rect => Range.Create(rect.Top, rect.Bottom)))
                    .ToList()
                    .MergeRanges()
                    .ToList());

    private static IList<Region> GetRegionsToSearchSimilarOperations(ChangeListData c)
    {
        // Token Ids must be unique or ToDictionary throws; an operation naming an Id absent here
        // makes the lookup below throw KeyNotFoundException.
        var index = c.DocumentTokens
            .ToDictionary(
                keySelector: t => t.Token.Id,
                elementSelector: t => t);

        return c.Operations
            .Where(op => op.Operation.Type != OperationType.Match)
            .SelectMany(op => op.Operation.GetTokensIds())
            .SelectMany(tokenId => index[tokenId].Regions.EmptyIfNull())
            .WhereNotNull()
            .ToList();
    }

    private double GetCoordinatesFromMark(float pageWidth, Range<double> ySpan)
    {
        // Left puts the bar 10 units left of the page's leftmost text (leftmost Left 30 gives 20)
        // and passes it through ClipBetween with 15 and 40; Right puts it 10 units past the
        // rightmost Right. Any other mark throws.
        double x = revisedLineStyle.Mark switch
        {
            WordMarkupRevisedLineMark.Left => (ySpan.Start - 10).ClipBetween(15, 40),
            WordMarkupRevisedLineMark.Right => (ySpan.End + 10).ClipBetween(pageWidth - 15, pageWidth - 40),
            _ => throw new InvalidOperationException($"Invalid value for revision line: {revisedLineStyle.Mark}"),
        };

        return x;
    }
}
