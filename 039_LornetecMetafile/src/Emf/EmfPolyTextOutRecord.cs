using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.Emf;

/// <summary>EMR_POLYTEXTOUTA (96) / _W (97): a header with a count, followed by <c>count</c>
/// fixed 40-byte text blocks each carrying its own reference point, options, and offsets.</summary>
internal readonly ref struct EmfPolyTextOutRecord
{
    private readonly bool _unicode;
    private readonly ReadOnlySpan<byte> _record;

    public EmfPolyTextOutRecord(ReadOnlySpan<byte> record, bool unicode)
    {
        _unicode = unicode;
        _record = record;
    }

    /// <summary>Why the first of the <c>Count</c> blocks is out of range;
    /// <see langword="null"/> when all are safe.</summary>
    public static string? Validate(ReadOnlySpan<byte> record, bool unicode,
        MetafileLimits limits)
    {
        if (record.Length < 40)
        {
            return "record-too-short";
        }

        // The count is capped before any block is visited, and the 40-byte stride keeps i × 40
        // within int.
        uint count = Le.U32(record, 36);
        // For example a count of 3 needs 120 bytes after offset 40, so at least 160 bytes in all.
        long required = count * 40L;
        if (count > (uint)limits.MaxTextChars || !Le.InRange(40, required, record.Length))
        {
            return "count-exceeds-record";
        }

        for (int i = 0; i < (int)count; i++)
        {
            string? fault = EmfText.Validate(record, 40 + i * 40, unicode, limits);
            if (fault != null)
            {
                return fault;
            }
        }

        return null;
    }

    public uint GraphicsMode => Le.U32(_record, 24);
    public int Count => (int)Le.U32(_record, 36);

    /// <summary>
    /// The index is not range-checked; keep i below Count.
    /// </summary>
    public EmfText this[int i] => new(_record, 40 + i * 40, _unicode);
}
