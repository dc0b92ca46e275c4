/*
 * Stamps a footer page number on each page after the first skipFirstN pages. Apply expands a token
 * template for each page and measures the text in 9-point Helvetica. FooterMatrix then places it
 * at the bottom of the visible box, turned to match the page's rotation, and the text is drawn
 * with an outline.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Utilities.NetStandard.Geometry;
using Lornetec.Utilities.NetStandard.Text;

namespace Lornetec.Sweeper.Engine.Bundle;

public enum PageNumberAlignment
{
    Left,
    Center,
    Right,
}

internal enum PageNumberToken
{
    Page,
    Total,
}

/// <summary>Footer page numbers stamped onto each page's own content stream.</summary>
internal static class PageNumberStamp
{
    private const double FontSize = 9d;
    private const double Margin = 36d;
    private const double Inset = 20d;
    private const double OutlineWidth = 1.5;

    /// <summary>
    /// Maps the names used inside template braces to the two tokens the expander callback resolves.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, PageNumberToken> s_tokens =
        new Dictionary<string, PageNumberToken>
        {
            ["page"] = PageNumberToken.Page,
            ["total"] = PageNumberToken.Total,
        };

    public static void Apply(
        QPdfDoc doc,
        int skipFirstN,
        string? format,
        PageNumberAlignment alignment)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(skipFirstN);
        int total = doc.PageCount;
        // When every page would be skipped, including an empty document, nothing is parsed or
        // drawn.
        if (total <= skipFirstN)
        {
            return;
        }

        // The template is parsed once and reused for every page. A null or blank format falls back
        // to the default template.
        IReadOnlyList<TemplateSegment> segments = TokenTemplate.Parse(
            string.IsNullOrWhiteSpace(format) ? "Page {page} of {total}" : format);

        int index = 0;
        foreach (QPdfPage page in doc.EnumeratePages())
        {
            int i = index++;
            if (i < skipFirstN)
            {
                continue;
            }

            // Skipped pages still count. With skipFirstN 2, the third page reads "Page 3 of 5" in
            // a five-page document, and total is always the full page count.
            int number = i + 1;
            string text = TokenTemplate.Expand(
                segments,
                s_tokens,
                token => token switch
                {
                    PageNumberToken.Page => number.ToString(CultureInfo.InvariantCulture),
                    PageNumberToken.Total => total.ToString(CultureInfo.InvariantCulture),
                    _ => "",
                });
            // The measured width only matters for Right and Center placement in FooterMatrix.
            double textWidth = StandardFontMetrics.MeasureText(
                QPdfStandardFont.Helvetica,
                FontSize,
                text);

            Rect<double> box = page.VisibleBox;
            TextMatrix matrix = FooterMatrix(
                rotate: page.Rotate,
                alignment: alignment,
                llx: box.MinX,
                lly: box.MinY,
                width: box.MaxX - box.MinX,
                height: box.MaxY - box.MinY,
                textWidth: textWidth);
            page.DrawOutlinedText(QPdfStandardFont.Helvetica, FontSize, matrix, text, OutlineWidth);
        }
    }

    /// <summary>
    /// Builds a text matrix whose origin is the footer start in the page's
    /// rotation-adjusted frame (the frame <c>VisibleBox</c> reports dimensions
    /// in) and whose baseline runs in reading direction. Exposed for tests.
    /// </summary>
    internal static TextMatrix FooterMatrix(
        int rotate,
        PageNumberAlignment alignment,
        double llx,
        double lly,
        double width,
        double height,
        double textWidth)
    {
        double urx = llx + width;
        double ury = lly + height;
        // Folds any rotation into 0..359, so -90 becomes 270. A value that is not a multiple of 90
        // takes the unrotated case.
        int n = ((rotate % 360) + 360) % 360;
        (double ex, double ey, double fx, double fy, double ox, double oy, double frameWidth) =
            n switch
            {
                90 => (0d, 1d, -1d, 0d, urx, lly, height),
                180 => (-1d, 0d, 0d, -1d, urx, ury, width),
                270 => (0d, -1d, 1d, 0d, llx, ury, height),
                _ => (1d, 0d, 0d, 1d, llx, lly, width),
            };
        // Offset along the baseline from the start of the frame. For an unrotated page 612 wide
        // with text 60 wide, Center gives (612 - 60) / 2 = 276.
        double along = alignment switch
        {
            PageNumberAlignment.Left => Margin,
            PageNumberAlignment.Right => frameWidth - textWidth - Margin,
            _ => (frameWidth - textWidth) / 2,
        };
        // The origin moves along the baseline and Inset units up from the footer edge. The example
        // above gives (1, 0, 0, 1, 276, 20). At rotate 90 on a 612x792 box it gives (0, 1, -1, 0,
        // 592, 366), which is 20 units in from the right edge.
        return new TextMatrix(
            ex,
            ey,
            fx,
            fy,
            ox + along * ex + Inset * fx,
            oy + along * ey + Inset * fy);
    }
}
