/*
 * Computes where a page border is drawn and turns it into up to four edge lines. TextExtent finds
 * the vertical span of text the border wraps, taking in the header or footer box unless its flag
 * excludes it. Resolve uses that span when offsets are measured from text, or the page edges
 * otherwise, and returns null when no visible edge remains.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal static class PageBorderResolver
{
    public static PageTextExtent TextExtent(PageSetup page, LayoutRect? header, LayoutRect? footer,
        bool bordersDoNotSurroundHeader, bool bordersDoNotSurroundFooter)
    {
        var top = page.MarginTop;
        // An excluded header moves the top down to the header's bottom, but never above the top
        // margin; an included header moves it up to the header's top.
        if (header is { } headerRect)
            top = bordersDoNotSurroundHeader
                ? Math.Max(page.MarginTop, headerRect.Y + headerRect.Height)
                : headerRect.Y;
        var bottom = page.Height - page.MarginBottom;
        // An excluded footer caps the bottom at the footer's top; an included one extends it to
        // the footer's bottom.
        if (footer is { } footerRect)
            bottom = bordersDoNotSurroundFooter ? Math.Min(bottom, footerRect.Y) : footerRect.Y + footerRect.Height;
        return new PageTextExtent(top, bottom);
    }

    public static PageBorderFrame? Resolve(PageSetup page, bool isFirstPageOfSection, PageTextExtent textExtent)
    {
        var borders = page.PageBorders;
        if (borders is null || !borders.HasVisibleEdge || !borders.AppliesToPage(isFirstPageOfSection)) return null;
        var fromPage = borders.OffsetFrom == PageBorderOffsetFrom.Page;
        // Page offsets inset inward from the page edges; text offsets push outward from the
        // margins and text extent.
        var left = fromPage ? EdgeInset(borders.Left) : page.MarginLeft - EdgeInset(borders.Left);
        var right = fromPage ? page.Width - EdgeInset(borders.Right) : page.Width - page.MarginRight + EdgeInset(borders.Right);
        var top = fromPage ? EdgeInset(borders.Top) : textExtent.Top - EdgeInset(borders.Top);
        var bottom = fromPage ? page.Height - EdgeInset(borders.Bottom) : textExtent.Bottom + EdgeInset(borders.Bottom);
        var edges = new List<PageBorderEdgeLine>(4);
        // Invisible or null edges are skipped, so the frame can hold fewer than four lines.
        AddEdge(edges, borders.Top, left, top, right, top);
        AddEdge(edges, borders.Bottom, left, bottom, right, bottom);
        AddEdge(edges, borders.Left, left, top, left, bottom);
        AddEdge(edges, borders.Right, right, top, right, bottom);
        return edges.Count == 0 ? null : new PageBorderFrame(edges, borders.BehindText);
    }

    /// <summary>
    /// The inset reaches the stroke's centre line: spacing 24 and width 4 give 26; an invisible
    /// edge gives 0.
    /// </summary>
    private static double EdgeInset(PageBorderEdge? edge) =>
        edge is { IsVisible: true } e ? e.SpacePoints + e.WidthPoints / 2 : 0;

    private static void AddEdge(List<PageBorderEdgeLine> edges, PageBorderEdge? edge, double fromX, double fromY, double toX, double toY)
    {
        if (edge is { IsVisible: true } e)
            edges.Add(new PageBorderEdgeLine(fromX, fromY, toX, toY, e.WidthPoints, e.ColorHex, e.Style));
    }
}

/// <summary>The vertical extent of a page's text that a page border wraps, in points from the page top.</summary>
internal readonly record struct PageTextExtent(double Top, double Bottom);
