using System.Collections.Generic;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Text;

/// <summary>
/// Result of shaping a string into positioned glyphs at a single typeface + size.
/// <para>The <see cref="Glyphs"/> keep the shaper's output order; shaping does not reorder runs (bidi is the
/// caller's job). HarfBuzz's own clustering *is* preserved — each glyph carries the index of the first input
/// character it represents — so a caller can map a glyph back to the run's text.</para>
/// </summary>
internal sealed record ShapedRun(
    IReadOnlyList<ShapedGlyph> Glyphs,
    double WidthPoints);

/// <summary>
/// One glyph from the shaper. <see cref="GlyphId"/> is the font's glyph index. The three advance
/// values are in points (already scaled from HarfBuzz's units-per-em), so a caller positions glyphs by
/// accumulating advances and adding each glyph's own offsets, in the run's own font size.
/// <para><see cref="Cluster"/> is the HarfBuzz cluster id — the index, into the shaped input run, of the first
/// character this glyph represents.</para>
/// </summary>
public readonly record struct ShapedGlyph(
    ushort GlyphId,
    double XAdvancePoints,
    double XOffsetPoints,
    double YOffsetPoints,
    int Cluster);
