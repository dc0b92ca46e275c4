/*
 * Immutable glyph covering a text span with box, font Id, flags and optional confidence; Id, Cell
 * and Ink are optional init-only extras.
 */
using System;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

public readonly record struct Glyph(int TextStart, int TextLength, Quad Box, ushort FontId, GlyphFlags Flags, float? Confidence)
{
    public GlyphId? Id { get; init; }
    public Quad? Cell { get; init; }
    public Quad? Ink { get; init; }
};
