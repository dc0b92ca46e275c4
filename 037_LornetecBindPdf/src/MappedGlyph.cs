/*
 * Immutable record placing one glyph within a content frame's operators, with its box, origin,
 * Unicode text, shape and optional replacement text.
 */
using Lornetec.Bind.Text;
using UglyToad.PdfPig.Core;
using PdfPoint = UglyToad.PdfPig.Core.PdfPoint;

namespace Lornetec.Bind.Pdf;

internal sealed record MappedGlyph(
    ContentFrame Frame,
    int Op,
    int Element,
    int Start,
    int Length,
    Quad Box,
    double Kern,
    string Unicode,
    int TextSequence,
    PdfPoint Origin,
    IReadOnlyList<ReplacementText>? ReplacementText,
    GlyphShape Shape,
    Quad Reach
) {
    /// <summary>
    /// Init-only, so it stays null unless set when the record is created.
    /// </summary>
    public string? UnseenBecause { get; init; }
}
