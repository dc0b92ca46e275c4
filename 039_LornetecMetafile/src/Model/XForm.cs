/*
 * Holds a six-float matrix stored in 24 bytes, whose identity is 1, 0, 0, 1, 0, 0.
 */
using System;
using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.Model;

internal readonly record struct XForm(float M11, float M12, float M21, float M22, float Dx, float Dy)
{
    public static XForm Identity { get; } = new(1, 0, 0, 1, 0, 0);

    public const int Size = 24;

    /// <summary>
    /// Reads M11 through Dy at offsets o to o+20, four bytes each.
    /// </summary>
    public static XForm Read(ReadOnlySpan<byte> s, int o) =>
        new(Le.F32(s, o), Le.F32(s, o + 4), Le.F32(s, o + 8), Le.F32(s, o + 12), Le.F32(s, o + 16), Le.F32(s, o + 20));
}
