using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.Emf;

/// <summary>EMR_SMALLTEXTOUT (108): a reference point, count, options and graphics mode,
/// with the per-character bytes following the header (no offset field).
/// <c>ETO_SMALL_CHARS</c> selects single-byte characters; the bounds rectangle is present
/// unless <c>ETO_NO_RECT</c>.</summary>
internal readonly ref struct EmfSmallTextOutRecord
{
    /// <summary>
    /// Nonzero selects one byte per character; otherwise characters are two bytes each.
    /// </summary>
    public const uint EtoSmallChars = 0x0200;

    private readonly ReadOnlySpan<byte> _record;

    public EmfSmallTextOutRecord(ReadOnlySpan<byte> record) => _record = record;

    /// <summary>Where the characters start: after the bounds rectangle when there is one.</summary>
    private static int HeaderSize(uint options) => (options & EmfText.EtoNoRect) == 0 ? 52 : 36;

    /// <summary>Why the 36-byte header or the inline character array is out of range;
    /// <see langword="null"/> when safe.</summary>
    public static string? Validate(ReadOnlySpan<byte> record, MetafileLimits limits)
    {
        // Count and options at 16 and 20 are read before the header size is known, so only 36
        // bytes are required at first.
        if (record.Length < 36)
        {
            return "record-too-short";
        }

        uint count = Le.U32(record, 16);
        uint options = Le.U32(record, 20);
        if (count > (uint)limits.MaxTextChars)
        {
            return "count-exceeds-limit";
        }

        // The characters follow the header directly; with a rectangle the header is 52 bytes, so 5
        // two-byte characters need bytes 52 to 61.
        long header = HeaderSize(options);
        ulong span = count;
        int charSize = (options & EtoSmallChars) == 0 ? 2 : 1;
        return Le.InRange(header, (long)span * charSize, record.Length)
            ? null
            : "text-out-of-range";
    }

    public PointL Reference => PointL.Read(_record, 8);
    public int CharCount => (int)Le.U32(_record, 16);
    public uint Options => Le.U32(_record, 20);
    public uint GraphicsMode => Le.U32(_record, 24);

    /// <summary>The characters are one byte each; two otherwise.</summary>
    public bool IsSmallChars => (Options & EtoSmallChars) != 0;

    /// <summary>The bounding rectangle when present; empty otherwise.</summary>
    public RectL Bounds => (Options & EmfText.EtoNoRect) == 0 ? RectL.Read(_record, 36) : default;

    /// <summary>The characters as stored, one or two bytes each.</summary>
    public ReadOnlySpan<byte> TextBytes =>
        _record.Slice(HeaderSize(Options), CharCount * (IsSmallChars ? 1 : 2));
}
