using System.Linq;
using Lornetec.PDF.Qpdf;

namespace Lornetec.Sweeper.Engine.Bundle;

/// <summary>
///     Page dimensions for the synthesized parts of a Bundle (the cover page and the index).
/// </summary>
internal static class BundlePageSize
{
    /// <summary>
    ///     US letterpaper (8.5 &times; 11 in), the fallback.
    /// </summary>
    public const double LetterWidth = 8.5 * 72;

    /// <summary>
    ///     US letterpaper (8.5 &times; 11 in), the fallback.
    /// </summary>
    public const double LetterHeight = 11 * 72;

    /// <summary>
    ///     Returns the rotation-normalized size of the document's first page, or US letterpaper
    ///     when the document has no pages or an implausible box.
    /// </summary>
    /// <remarks>
    ///     Orienting the synthesized pages to the document they prepend to keeps a Bundle in
    ///     portrait or landscape formatting throughout.
    /// </remarks>
    public static (double Width, double Height) MatchDocument(QPdfDoc doc)
    {
        var firstPage = doc.EnumeratePages().FirstOrDefault();
        if (firstPage == null)
        {
            return (LetterWidth, LetterHeight);
        }

        var mediaBox = firstPage.MediaBox;
        // Brings negative or over-360 Rotate values into 0 to 359, so -90 becomes 270.
        var rotation = (firstPage.Rotate % 360 + 360) % 360;
        double width, height;
        // A quarter-turned page is displayed with its box sides swapped, so width and height are
        // exchanged to match what readers see.
        if (rotation is 90 or 270)
        {
            width = mediaBox.Height;
            height = mediaBox.Width;
        }
        else
        {
            width = mediaBox.Width;
            height = mediaBox.Height;
        }

        // Only sizes between 200 and 1700 pt on both sides are accepted; anything else falls back
        // to letterpaper.
        return width is >= 200 and <= 1700 && height is >= 200 and <= 1700
            ? (width, height)
            : (LetterWidth, LetterHeight);
    }
}
