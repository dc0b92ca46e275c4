using Lornetec.Bind.Text;

namespace Lornetec.Bind.Engine.Redaction;

/// <summary>
/// Stores the glyphs that we're painting over (glyphs) and/or 
/// the geometric rects that we're painting over (rects). 
/// </summary>
internal sealed record PlanIntent(
    IReadOnlyList<GlyphId>? Glyphs,
    IReadOnlyList<Quad>? Rects);
