using System.Runtime.CompilerServices;
using Lornetec.Docx.Layout.Model;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Text;

/// <summary>
/// A positioned glyph run from <see cref="SkiaTextMetrics.PositionGlyphs"/>: the glyph ids, the origin of each glyph, the run's width,
/// and optionally the run's text with the UTF-8 cluster offset of each glyph.
/// </summary>
internal sealed record PositionedGlyphRun(ushort[] Glyphs, SKPoint[] Positions, double Width, string Text = "", uint[]? Clusters = null);
