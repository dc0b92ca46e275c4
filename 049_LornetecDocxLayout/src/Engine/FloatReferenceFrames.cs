using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>The positioning frames anchored-float anchoring resolves against at one float flow site:
/// the page, the body column, the anchor marker, the anchor line, the paragraph top and, inside a table, the cell.
/// Immutable; updates pass through a with expression.</summary>
internal readonly record struct FloatReferenceFrames(PageSetup Page, double ColumnX, double ColumnWidth, double MarkerX, LayoutRect AnchorLine = default, double ParagraphBoxTop = 0, CellContainerFrames? Cell = null)
{
    /// <summary>Resolves a float's anchored origin against the host's reference frames: the horizontal origin, then the vertical origin,
    /// noting any inside/outside approximation.</summary>
    public (double X, double Y) Origin(FloatingAnchorPosition horizontal, FloatingAnchorPosition vertical, double width, double height, string sourcePath, List<Diagnostic> diagnostics, FloatingDistances effectExtent = default, bool relativeWidth = false)
    {
        // The horizontal origin carries the effect extent, so the drawn object sits inside its
        // frame with room for shadows or glow; the vertical origin takes no extent.
        var x = PositionOriginX(horizontal, width, sourcePath, diagnostics, effectExtent, relativeWidth);
        var y = PositionOffset(vertical, height);
        FloatApproximations.ReportInsideOutsideApproximated(horizontal, vertical, sourcePath, diagnostics);
        return (x, y);
    }

    /// <summary>The horizontal origin alone, without effect extent.</summary>
    public double OriginX(FloatingAnchorPosition horizontal, double width, string sourcePath, List<Diagnostic> diagnostics)
        => PositionOriginX(horizontal, width, sourcePath, diagnostics);

    /// <summary>The horizontal origin: the reference frame plus one placement term, by alignment. Inside aligns like left and outside like right;
    /// an unaligned position adds the percent offset of the frame span, or the point offset.</summary>
    private double PositionOriginX(FloatingAnchorPosition anchor, double size, string sourcePath, List<Diagnostic> diagnostics, FloatingDistances effectExtent = default, bool relativeWidth = false)
    {
        var (frame, span) = HorizontalFrame(anchor.RelativeFrom, sourcePath, diagnostics);
        // With a relative width the size already spans the frame share, so the effect extent is
        // not added again; otherwise a 100 pt shape with 5 pt extent each side aligns as 110 pt
        // wide.
        var width = relativeWidth ? size : size + effectExtent.Left + effectExtent.Right;
        // Aligned cases shift right by the left extent so the visible edge lands on the frame
        // edge. The offset case adds no extent. Example: right aligned, frame 72, span 468, width
        // 110, extent left 5 gives 72 + 468 - 110 + 5 = 435.
        return anchor.Alignment switch
        {
            FloatingAlignment.Left or FloatingAlignment.Inside => frame + effectExtent.Left,
            FloatingAlignment.Right or FloatingAlignment.Outside => frame + span - width + effectExtent.Left,
            FloatingAlignment.Center => frame + (span - width) / 2 + effectExtent.Left,
            _ => frame + (anchor.OffsetPercent is { } percent ? span * percent : anchor.OffsetPoints),
        };
    }

    /// <summary>The vertical origin: one term, by alignment. Inside aligns like top and outside like bottom;
    /// an unaligned position adds the percent offset of the frame span, or the point offset.</summary>
    private double PositionOffset(FloatingAnchorPosition anchor, double size)
    {
        // The vertical term has no effect extent, unlike the horizontal one.
        var (frame, span) = VerticalFrame(anchor.RelativeFrom);
        return anchor.Alignment switch
        {
            FloatingAlignment.Top or FloatingAlignment.Inside => frame,
            FloatingAlignment.Bottom or FloatingAlignment.Outside => frame + span - size,
            FloatingAlignment.Center => frame + (span - size) / 2,
            _ => frame + (anchor.OffsetPercent is { } percent ? span * percent : anchor.OffsetPoints),
        };
    }

    /// <summary>Horizontal reference frame (origin, span) for a floating object, by relativeFrom: the page, or the cell box when a table cell resolves; the column; a margin band — the cell's own band when the container resolves; the character, reported as a fallback.</summary>
    public (double Origin, double Span) HorizontalFrame(FloatingRelativeFrom from, string sourcePath, List<Diagnostic> diagnostics) => from switch
    {
        FloatingRelativeFrom.Page => Cell is { } cp ? (cp.Cell.X, cp.Cell.Width) : (0, Page.Width),
        FloatingRelativeFrom.Margin => Cell is { } cm ? (cm.Content.X, cm.Content.Width)
            : (Page.MarginLeft, Page.Width - Page.MarginLeft - Page.MarginRight),
        FloatingRelativeFrom.Column => (ColumnX, ColumnWidth),
        FloatingRelativeFrom.LeftMargin => Cell is { } cl
            ? (cl.Cell.X, Math.Max(0, cl.Content.X - cl.Cell.X)) : (0, Page.MarginLeft),
        FloatingRelativeFrom.InsideMargin => Cell is { } cin
            ? (cin.Cell.X, Math.Max(0, cin.Content.X - cin.Cell.X)) : (0, Page.MarginLeft),
        FloatingRelativeFrom.RightMargin => Cell is { } cr
            ? (cr.Content.X + cr.Content.Width, Math.Max(0, cr.Cell.X + cr.Cell.Width - cr.Content.X - cr.Content.Width))
            : (Page.Width - Page.MarginRight, Page.MarginRight),
        FloatingRelativeFrom.OutsideMargin => Cell is { } co
            ? (co.Content.X + co.Content.Width, Math.Max(0, co.Cell.X + co.Cell.Width - co.Content.X - co.Content.Width))
            : (Page.Width - Page.MarginRight, Page.MarginRight),
        FloatingRelativeFrom.Character => CharacterFrame(MarkerX, ColumnX + ColumnWidth, sourcePath, diagnostics),
        _ => (ColumnX, ColumnWidth),
    };

    /// <summary>The character frame: from the anchor marker to the column's right edge, at least one point wide; reported as a fallback.</summary>
    private static (double Origin, double Span) CharacterFrame(double markerX, double columnRight, string sourcePath, List<Diagnostic> diagnostics)
    {
        // The fallback is reported on every resolution against the character frame.
        FloatApproximations.ReportCharacterFrameFallback(sourcePath, diagnostics);
        // The span is at least one point, so a marker at or past the column's right edge still
        // gives a positive span for percent and alignment terms.
        return (markerX, Math.Max(1, columnRight - markerX));
    }

    /// <summary>Vertical reference frame (top, span) for a floating object, by relativeFrom: the cell content box for the page-space refs when a cell resolves; otherwise page, vertical margins, paragraph and line.</summary>
    public (double Top, double Span) VerticalFrame(FloatingRelativeFrom from)
    {
        // Inside a cell every page-space reference collapses to the cell content box; Paragraph
        // and Line keep their flow frames.
        if (Cell is { } c && from is FloatingRelativeFrom.Page or FloatingRelativeFrom.Margin or FloatingRelativeFrom.TopMargin
            or FloatingRelativeFrom.BottomMargin or FloatingRelativeFrom.InsideMargin or FloatingRelativeFrom.OutsideMargin)
        {
            return (c.Content.Y, c.Content.Height);
        }
        var regionHeight = Page.Height - Page.MarginTop - Page.MarginBottom;
        return from switch
        {
            FloatingRelativeFrom.Page => (0, Page.Height),
            FloatingRelativeFrom.Margin => (Page.MarginTop, regionHeight),
            FloatingRelativeFrom.Paragraph => (ParagraphBoxTop, regionHeight),
            FloatingRelativeFrom.Line => (AnchorLine.Y, AnchorLine.Height),
            FloatingRelativeFrom.TopMargin or FloatingRelativeFrom.InsideMargin => (0, Page.MarginTop),
            FloatingRelativeFrom.BottomMargin or FloatingRelativeFrom.OutsideMargin => (Page.Height - Page.MarginBottom, Page.MarginBottom),
            _ => (ParagraphBoxTop, regionHeight),
        };
    }

    /// <summary>Whether a vertical reference resolves in flow coordinates (the page-space refs — Page/Margin/TopMargin/BottomMargin/InsideMargin/OutsideMargin — do not).</summary>
    public static bool IsFlowRelativeVertical(FloatingRelativeFrom from)
        => from is not (FloatingRelativeFrom.Page or FloatingRelativeFrom.Margin
            or FloatingRelativeFrom.TopMargin or FloatingRelativeFrom.BottomMargin
            or FloatingRelativeFrom.InsideMargin or FloatingRelativeFrom.OutsideMargin);
}
