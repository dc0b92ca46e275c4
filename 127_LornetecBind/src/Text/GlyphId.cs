/*
 * Glyph key from frame string, op and index, compared by value.
 */
using System;

namespace Lornetec.Bind.Text;

public readonly record struct GlyphId(string Frame, int Op, int Index);
