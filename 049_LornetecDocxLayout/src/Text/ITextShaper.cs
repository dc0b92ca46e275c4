using System;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Text;

using Model;

using HarfBuzzSharp;

using Buffer = HarfBuzzSharp.Buffer;

/// <summary>
/// Shapes text into glyphs — the seam between text layout and shaping so `DocxContainerLayouter` can be
/// unit-tested with a fake shaper without linking HarfBuzz, and so the shaper can be swapped (e.g. for a
/// different backend) without touching layout. Production implementation is always
/// `HarfBuzzTextShaper`.
/// </summary>
internal partial interface ITextShaper
{
    /// <summary>Shape <paramref name="text"/> in <paramref name="typeface"/> at <paramref name="fontSizePoints"/>, optionally hinting RTL.</summary>
    /// <param name="text">The run's text, exactly as it appears in the document — bidi isn't reorganised here.</param>
    /// <param name="typeface">The resolved OpenType face the renderer will publish later (shared across the two so glyph ids match).</param>
    /// <param name="fontSizePoints">The run's font size in points — used to scale HarfBuzz units-per-em into the layout's point space.</param>
    /// <param name="direction">Hint for direction-sensitive scripts (Hebrew, Arabic, …); ignored when there's nothing RTL for it to matter.</param>
    /// <param name="applyKerning">Whether to apply the font's `kern` feature; turned off when the run sets <c>Word</c>'s `w:kern` to off, so glyph advances stay at their unkerned widths.</param>
    ShapedRun Shape(string text, SKTypeface typeface, double fontSizePoints, TextDirection direction, bool applyKerning,
        LigatureSets ligatures = LigatureSets.None);
}
