using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.Emf;

/// <summary>
/// The end-of-file record; it may carry a palette described by an entry count and an offset.
/// </summary>
internal readonly ref struct EmfEofRecord
{
    private readonly ReadOnlySpan<byte> _record;

    public EmfEofRecord(ReadOnlySpan<byte> record) => _record = record;

    /// <summary>Why the palette cannot be read; <see langword="null"/> when safe.</summary>
    public static string? Validate(ReadOnlySpan<byte> record)
    {
        if (record.Length < 16)
        {
            return "record-too-short";
        }

        uint count = Le.U32(record, 8);
        // Each palette entry is 4 bytes, so 16 entries need 64 bytes starting at the offset at 12.
        return count == 0 || Le.InRange(Le.U32(record, 12), (long)count * 4, record.Length)
            ? null
            : "palette-out-of-range";
    }

    /// <summary>Nonzero when the file carries a palette.</summary>
    public int PaletteEntries => (int)Le.U32(_record, 8);
}
