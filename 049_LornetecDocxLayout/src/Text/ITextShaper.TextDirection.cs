/*
 * Adds a Shape call taking text, a Skia typeface and a point size, and declares TextDirection with
 * LeftToRight as zero.
 */
using Lornetec.Docx.Layout.Model;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Text;

internal partial interface ITextShaper
{
    ShapedRun Shape(string text, SKTypeface typeface, double fontSizePoints);
}

internal enum TextDirection
{
    LeftToRight,
    RightToLeft,
}
