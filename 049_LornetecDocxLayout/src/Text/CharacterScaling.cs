/*
 * Turns a requested character-scale factor into the factor actually applied, so that the font's
 * average character width scales to a whole number of font units. The width is read from a font
 * table once per typeface and kept in a concurrent cache.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using SkiaSharp;

// Character scaling for OOXML w:w percentages, snapped to the font's average character width.
namespace Lornetec.Docx.Layout.Text;

internal static class CharacterScaling
{
    private static readonly uint TableTag = 0x4F532F32u; // "OS/2"
    private static readonly ConcurrentDictionary<SKTypeface, int> CachedAverageCharWidth = new();

    public static double EffectiveScale(SKTypeface typeface, double characterScale)
    {
        ArgumentNullException.ThrowIfNull(typeface);
        if (characterScale == 1.0)
        {
            return 1.0;
        }

        // With avg 455 and scale 0.9, 409.5 floors to 409, giving about 0.8989. The 1e-6 keeps a
        // product that lands a hair below a whole number from losing a unit.
        int avg = AverageCharWidthUnits(typeface);
        if (avg > 0)
        {
            // Snap the scaled average width down to whole font units.
            return System.Math.Floor(avg * characterScale + 1e-6) / avg;
        }

        // Without a usable width the requested scale is returned unchanged.
        return characterScale;
    }

    public static int AverageCharWidthUnits(SKTypeface typeface)
    {
        ArgumentNullException.ThrowIfNull(typeface);
        return CachedAverageCharWidth.GetOrAdd(typeface, face =>
        {
            byte[]? table = Fonts.FontFaceTables.TryGetTable(face, TableTag);
            // Reads the signed big-endian 16-bit value at byte offset 2 and clamps negatives to 0;
            // a missing or shorter table caches 0.
            return table is { Length: >= 4 } ? Math.Max((int)BinaryPrimitives.ReadInt16BigEndian(table.AsSpan(2, 2)), 0) : 0;
        });
    }
}
