using System.Buffers.Binary;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// Reads a face's own OpenType tables for the little Skia does not tell us: the face's own bold
/// declaration, and whether a "bold" the matcher returned is the regular face itself.
/// </summary>
/// <remarks>
/// A table we cannot read answers "no declaration", the same as a face that carries no such table.
/// </remarks>
internal static class FontFaceTables
{
    /// <summary><c>macStyle</c> sits at byte 44 of the <c>head</c> table.</summary>
    private const uint HEAD_TAG = 0x6865_6164;

    /// <summary>OS/2 <c>usWeightClass</c> sits at byte 4, <c>fsSelection</c> at byte 62.</summary>
    private const uint OS_2_TAG = 0x4F53_2F32;

    /// <summary>The variation-axes table of a variable font.</summary>
    private const uint FVAR_TAG = 0x6676_6172;

    /// <summary>The lowest OS/2 weight class that counts as bold.</summary>
    private const int BoldWeightThreshold = 600;

    /// <summary>
    /// Whether the face declares itself bold in its OS/2 weight class, its OS/2 <c>fsSelection</c>
    /// or its <c>head.macStyle</c>.
    /// </summary>
    /// <param name="typeface">The face to read.</param>
    public static bool DeclaresBold(SKTypeface typeface)
    {
        ArgumentNullException.ThrowIfNull(typeface);

        // Any one of the three declarations is enough.
        var os2 = TryGetTable(typeface, OS_2_TAG);
        // usWeightClass at offset 4; 600, semibold, is the lowest weight counted as bold.
        if (ReadUInt16(os2, 4, out var weight) && weight >= BoldWeightThreshold)
            return true;

        // A table too short for either word fails that test and falls through to the next
        // declaration.
        if (ReadUInt16(os2, 62, out var fsSelection) && (fsSelection & 0x0020) != 0) // fsSelection bit 5 = BOLD
            return true;

        // macStyle is checked last, so a face with no OS/2 table can still declare bold.
        return ReadUInt16(TryGetTable(typeface, HEAD_TAG), 44, out var macStyle)
            && (macStyle & 0x0001) != 0; // macStyle bit 0 = bold
    }

    /// <summary>
    /// Whether <paramref name="reportedBold"/> is merely the regular face handed back for a bold request,
    /// so the bold has to be synthesised.
    /// </summary>
    /// <param name="reportedBold">The typeface the family answered a bold request with.</param>
    /// <param name="regular">The regular face of the same family.</param>
    /// <remarks>A variable font returns the same file for both, but reaches bold through its axes.</remarks>
    public static bool IsSimulatedBold(SKTypeface reportedBold, SKTypeface regular)
    {
        ArgumentNullException.ThrowIfNull(reportedBold);
        ArgumentNullException.ThrowIfNull(regular);

        // A variable font hands back the same file for bold but reaches it through its weight
        // axis, so it is not treated as synthetic.
        return SameGlyphOutlines(reportedBold, regular) && !HasVariationAxes(reportedBold);
    }

    /// <summary>
    /// Whether the two faces carry byte-identical <c>head</c> tables, that is, are the same font.
    /// </summary>
    private static bool SameGlyphOutlines(SKTypeface a, SKTypeface b)
    {
        // The head table holds the font's checksum adjustment and timestamps, so byte-identical
        // head tables mean the same font file.
        var boldHead = TryGetTable(a, HEAD_TAG);
        var regularHead = TryGetTable(b, HEAD_TAG);
        // A face with no readable head table is never judged the same as another, so it never gets
        // synthetic bold from this test.
        return boldHead is not null
            && regularHead is not null
            && boldHead.AsSpan().SequenceEqual(regularHead);
    }

    /// <summary>
    /// Whether the face carries a non-empty <c>fvar</c> table.
    /// </summary>
    private static bool HasVariationAxes(SKTypeface typeface)
    {
        var fvar = TryGetTable(typeface, FVAR_TAG);
        // An empty fvar table counts as no variation axes.
        return fvar is not null && fvar.Length > 0;
    }

    /// <summary>
    /// A table's raw bytes, or <see langword="null"/> when the face carries none.
    /// </summary>
    internal static byte[]? TryGetTable(SKTypeface typeface, uint tag)
    {
        // Any exception is swallowed, not just the expected ones, so a malformed table never fails
        // layout.
        try
        {
            return typeface.GetTableData(tag);
        }
        catch
        {
            // A face whose table cannot be read is treated like a face that carries no such table,
            // so a malformed font never fails layout.
            return null;
        }
    }

    /// <summary>
    /// Reads one big-endian 16-bit word, or <see langword="false"/> when the table is too short.
    /// </summary>
    /// <param name="table">The raw bytes, or <see langword="null"/> when the face carries none.</param>
    /// <param name="offset">Byte offset of the word within the table.</param>
    /// <param name="value">The word, unless the table is too short to hold it.</param>
    private static bool ReadUInt16(byte[]? table, int offset, out ushort value)
    {
        // The bounds check keeps a truncated table from throwing out of AsSpan.
        if (table is null || table.Length < offset + 2)
        {
            value = 0;
            return false;
        }

        value = BinaryPrimitives.ReadUInt16BigEndian(table.AsSpan(offset, 2));
        return true;
    }
}
