using Lornetec.Docx.Layout.Model;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Text;

internal interface ITextShaper
{
    ShapedRun Shape(string text, SKTypeface typeface, double fontSizePoints);

    /// <summary>
    /// Ligatures default to none, so callers must ask for ligatures explicitly.
    /// </summary>
    ShapedRun Shape(string text, SKTypeface typeface, double fontSizePoints, TextDirection direction, bool applyKerning, LigatureSets ligatures = LigatureSets.None);
}

/// <summary>
/// Direction of a shaped run after bidi resolution.
/// </summary>
internal enum TextDirection
{
    LeftToRight,
    RightToLeft,
}
