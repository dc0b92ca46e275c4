/*
 * Computes line-number labels for a page's body lines while keeping a running counter across
 * calls, so pages must be numbered in order. The counter restarts on every page, when the section
 * path changes, or only once for continuous numbering. Number walks paragraph lines that are not
 * suppressed and have nonzero height. Labels are placed a gap outside the paragraph's flow band or
 * the page content band, on the right side when the section is bidirectional. LineStamper rebuilds
 * frames with a line transform through paragraphs, nested table cells and other blocks, and
 * MeasuredCell computes the span of a cell's flow-relative floaters.
 */
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Fonts;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>Adds document and section line numbers after body content is known.</summary>
internal sealed class LineNumberer(LayoutContext ctx)
{
    private int _count;
    private bool _continuousUsed;
    private string? _lastSectionPath;
    private RunProperties? _stampRunProperties;
    private ResolvedFont? _stampFont;

    public IReadOnlyList<LineNumberFrame> Number(PendingPage page, IReadOnlyList<BlockFrame> body)
    {
        var settings = page.PageSetup.LineNumbering;
        if (!settings.Enabled)
        {
            // Recording the section even while numbering is off lets a later enabled page under
            // NewSection notice that the section changed.
            _lastSectionPath = page.SectionSourcePath;
            return [];
        }
        // Continuous restarts only on the first enabled page this instance sees, and unrecognised
        // modes restart on every page.
        var restarts = settings.Restart switch
        {
            LineNumberRestart.NewPage => true,
            LineNumberRestart.NewSection => page.SectionSourcePath != _lastSectionPath,
            LineNumberRestart.Continuous => !_continuousUsed,
            _ => true
        };
        if (restarts) _count = settings.Start;
        _continuousUsed = true; _lastSectionPath = page.SectionSourcePath;
        // Run properties and font are resolved on the first numbered page and then reused for all
        // later pages.
        _stampRunProperties ??= ctx.Document.LineNumberRun;
        _stampFont ??= ctx.Fonts.Resolve(_stampRunProperties.FontFamily, _stampRunProperties.Bold, _stampRunProperties.Italic);
        var setup = page.PageSetup;
        // Without an explicit distance, the gap is 9 points for multi-column layouts and 18
        // otherwise.
        var gap = settings.DistancePoints ?? (setup.Columns.Count > 1 ? 9 : 18);
        // Spans from the container's left edge to the right margin, e.g. ContainerX 72, width 612
        // and right margin 72 give (72, 468).
        var fallbackBand = (page.ContainerX, setup.Width - setup.MarginRight - page.ContainerX);
        var result = new List<LineNumberFrame>();
        foreach (var (paragraph, line) in EnumerateLines(body))
        {
            var current = _count++;
            // Every line consumes a number even when it gets no label; with Start 1 and CountBy 5,
            // only the fifth line is labeled.
            if (current % settings.CountBy != 0) continue;
            var band = ResolveBand(paragraph, fallbackBand);
            var text = current.ToString(System.Globalization.CultureInfo.InvariantCulture);
            var width = ctx.MeasureText(text, _stampRunProperties, 0);
            // In left-to-right sections the label's right edge sits gap points before the band,
            // and in bidi sections the label starts gap points after the band's right edge.
            var x = setup.Bidi ? band.X + band.W + gap : band.X - gap - width;
            var bounds = new LayoutRect(x, line.Bounds.Y, width, line.Bounds.Height);
            result.Add(new(current, text, bounds, line.Baseline, _stampRunProperties, _stampFont));
        }
        return result;
    }

    private static (double X, double W) ResolveBand(ParagraphFrame paragraph, (double X, double W) body)
    {
        // Paragraphs inside text frames ignore their own flow band and use the page band.
        return paragraph.Paragraph.Properties.TextFrame == null && paragraph.FlowBand is { } band ? band : body;
    }

    private static IEnumerable<(ParagraphFrame Paragraph, LineFrame Line)> EnumerateLines(
        IReadOnlyList<BlockFrame> blocks)
    {
        foreach (var block in blocks)
        {
            if (block is not ParagraphFrame paragraph || paragraph.Paragraph.Properties.SuppressLineNumbers)
                continue;
            foreach (var line in paragraph.ParagraphLines)
                if (line.Bounds.Height > 0) yield return (paragraph, line);
        }
    }
}

/// <summary>Line-stamping helpers for wrappers that own margins in page coordinates.</summary>
internal static class LineStamper
{
    internal static IReadOnlyList<BlockFrame> Stamp(
        IReadOnlyList<BlockFrame> blocks, Func<LineFrame, LineFrame> mutate)
        => [.. blocks.Select(block => StampBlock(block, mutate))];

    private static BlockFrame StampBlock(BlockFrame block, Func<LineFrame, LineFrame> mutate)
        => block switch
        {
            ParagraphFrame paragraph => paragraph with { ParagraphLines = [.. paragraph.ParagraphLines.Select(mutate)] },
            TableFrame table => table with { Rows = [.. table.Rows.Select(row => row with
            {
                Cells = [.. row.Cells.Select(cell => cell with { Blocks = Stamp(cell.Blocks, mutate) })]
            })] },
            _ => block with { Lines = [.. block.Lines.Select(mutate)] }
        };
}

internal readonly record struct MeasuredCell(
    int Start,
    int End,
    double CellX,
    double CellWidth,
    double ContentX,
    double ContentWidth,
    double ContentTop,
    double ContentHeight,
    double MarginTop,
    double MarginBottom,
    TableCell Cell,
    IReadOnlyList<BlockFrame> ChildFrames,
    double MergeContentHeight,
    IReadOnlyList<AnchorPlacement> Anchors)
{
    public bool IsRotated { get; init; }

    /// <summary>The vertical span covering the cell's content and its in-cell floaters
    /// that are positioned relative to the text flow.</summary>
    public (double Top, double Height) FloatEnvelope(double contentTop)
    {
        // The span starts as the content area and grows to cover each qualifying floater.
        var top = contentTop;
        var bottom = contentTop + ContentHeight;
        foreach (var anchor in Anchors)
        {
            // Only anchors that have no container, lay out in the cell, have no wrap and use a
            // fixed offset from a flow-relative origin count here, and heights sized by percentage
            // are excluded.
            if (anchor.Container.HasValue
                || anchor.Object is not { LayoutInCell: true, Wrap: FloatingWrap.None })
                continue;
            if (anchor.Object.RelativeSize is { HeightPercent: > 0 } relativeSize && relativeSize.HeightFrom != null)
                continue;
            if (!FloatResolver.IsFlowRelativeVertical(anchor.Object.Vertical.RelativeFrom)
                || anchor.Object.Vertical is not { Alignment: FloatingAlignment.Offset,
                                                   OffsetPercent: null })
                continue;
            // Example: a line-relative anchor with line Y 100, offset -10 and height 30, over
            // content top 95 and height 20, gives (90, 30).
            var y = (anchor.Object.Vertical.RelativeFrom == FloatingRelativeFrom.Line
                        ? anchor.AnchorLine.Y : anchor.ParagraphBoxTop)
                    + anchor.Object.Vertical.OffsetPoints;
            top = Math.Min(top, y);
            bottom = Math.Max(bottom, y + anchor.Object.HeightPoints);
        }
        return (top, bottom - top);
    }
}
