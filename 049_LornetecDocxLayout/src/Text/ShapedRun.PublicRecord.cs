/*
 * Holds a shaper's output: the shaped glyphs in order and the run's width in points.
 */
namespace Lornetec.Docx.Layout.Text;

public sealed record ShapedRun(IReadOnlyList<ShapedGlyph> Glyphs, double WidthPoints);
