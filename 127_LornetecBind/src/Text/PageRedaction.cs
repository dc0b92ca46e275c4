using System;
using System.Collections.Generic;

namespace Lornetec.Bind.Text;

/// <summary>
/// One page's redactions. <see cref="IReadOnlyList{T}"/> serializes as a JSON array.
/// </summary>
/// <param name="Page">0-based page index.</param>
/// <param name="Rects">Quads on this page to redact.</param>
/// <param name="WholeImages">References to whole images.</param>
/// <param name="WholePage">Whether the whole page must be redacted.</param>
public sealed record PageRedaction(
    int Page, IReadOnlyList<Quad> Rects, IReadOnlyList<ImageRef> WholeImages, bool WholePage)
{
    /// <summary>Glyph sub-ranges on this page (content-stream redaction).</summary>
    public IReadOnlyList<GlyphRange> Ranges { get; init; } = Array.Empty<GlyphRange>();

    /// <summary>Whole-image draw coverage rectangles.</summary>
    public IReadOnlyList<Quad> Coverage { get; init; } = Array.Empty<Quad>();

    /// <summary>
    /// Per-page raster DPI for forced-raster content redaction; omitted-if-null so plans
    /// without forced raster serialize unchanged.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore(
        Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public int? RasterDpi { get; init; }
}

/// <summary>
/// A glyph sub-range of a page plus its intended coverage rectangles.
/// </summary>
/// <param name="Coverage">The intended coverage rectangles.</param>
/// <param name="Glyphs">The glyph identifiers.</param>
public sealed record GlyphRange(IReadOnlyList<Quad> Coverage, IReadOnlyList<GlyphId> Glyphs);

/// <summary>A reference to a whole image embedded on a page.</summary>
/// <param name="ObjectHash">The image XObject's definition hash.</param>
/// <param name="Placement">The placement rectangle.</param>
public sealed record ImageRef(string ObjectHash, Quad Placement);

/// <summary>A flagged image-paint object: its target and fate.</summary>
/// <param name="Target">The object reference.</param>
/// <param name="Action">The fate decision.</param>
public sealed record ObjectRedaction(ObjectRef Target, ObjectAction Action);
