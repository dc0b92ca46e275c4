using System.Runtime.InteropServices;
using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.Emf;

/// <summary>The <c>EmrText</c> block shared by <c>EXTTEXTOUTA/W</c> and <c>POLYTEXTOUTA/W</c>:
/// a reference point, a bounding rectangle, an options word, the text in the record's
/// character size, and optional per-character advances.</summary>
internal readonly ref struct EmfText
{
    public const uint EtoOpaque = 0x0002;
    public const uint EtoClipped = 0x0004;
    public const uint EtoGlyphIndex = 0x0010;
    public const uint EtoNoRect = 0x0100;
    public const uint EtoPdy = 0x2000;

    /// <summary>
    /// Each block is addressed by _at inside the whole record, so the string and dx offsets are
    /// measured from the record start, not from the block.
    /// </summary>
    private readonly ReadOnlySpan<byte> _record;
    private readonly int _at;
    private readonly bool _unicode;

    /// <summary><paramref name="unicode"/> is the characters' width: two bytes each when set,
    /// one otherwise.</summary>
    public EmfText(ReadOnlySpan<byte> record, int at, bool unicode)
    {
        _record = record;
        _at = at;
        _unicode = unicode;
    }

    /// <summary>The size of this block's fixed part: the optional rectangle moves the
    /// variable-length part up, and the dx array's offset moves with it.</summary>
    private static int HeaderSize(uint options) => (options & EtoNoRect) == 0 ? 40 : 24;

    /// <summary>Why the block beginning at <paramref name="at"/> cannot be decoded;
    /// <see langword="null"/> when safe.</summary>
    public static string? Validate(ReadOnlySpan<byte> record, int at, bool unicode,
        MetafileLimits limits)
    {
        // The options word at at+16 has to be readable before HeaderSize can be known, so the
        // 24-byte short header is checked first and the full header after.
        if (!Le.InRange(at, 24, record.Length))
        {
            return "record-too-short";
        }

        uint options = Le.U32(record, at + 16);
        if (!Le.InRange(at, HeaderSize(options), record.Length))
        {
            return "record-too-short";
        }

        uint count = Le.U32(record, at + 8);
        if (count > (uint)limits.MaxTextChars)
        {
            return "count-exceeds-limit";
        }
        // With no characters, neither the string nor the dx offsets are checked, which matches
        // Text, AnsiText and Dx returning empty when CharCount is zero.
        if (count == 0)
        {
            return null;
        }

        // Widening to ulong before multiplying keeps count times the character size from
        // overflowing; for example 1,000 UTF-16 characters need 2,000 bytes from offString.
        ulong offString = Le.U32(record, at + 12);
        ulong span = count;
        int charSize = unicode ? 2 : 1;
        if (!Le.InRange((long)offString, (long)span * charSize, record.Length))
        {
            return "text-out-of-range";
        }

        // The dx offset is the last field of the fixed part, at+36 with a rectangle or at+20
        // without one.
        uint offDx = Le.U32(record, at + HeaderSize(options) - 4);
        ulong cells = count;
        // With EtoPdy each character has an x and a y advance; for example 10 characters need 10 ×
        // 2 × 4 = 80 bytes.
        int dxStep = (options & EtoPdy) == 0 ? 1 : 2;
        long dxBytes = (long)cells * dxStep * 4;
        return offDx != 0 && !Le.InRange(offDx, dxBytes, record.Length)
            ? "dx-out-of-range"
            : null;
    }

    /// <summary>The text's characters are two bytes each; ANSI is one.</summary>
    public bool IsUnicode => _unicode;

    /// <summary>The point the text is drawn against, interpreted per <c>TextAlign</c>.</summary>
    public PointL Reference => PointL.Read(_record, _at);

    /// <summary>
    /// The cast can only be trusted after Validate, which caps the count at MaxTextChars.
    /// </summary>
    public int CharCount => (int)Le.U32(_record, _at + 8);
    public uint Options => Le.U32(_record, _at + 16);
    public bool HasRect => (Options & EtoNoRect) == 0;

    /// <summary>The bounding rectangle when present; empty otherwise.</summary>
    public RectL Rect => HasRect ? RectL.Read(_record, _at + 20) : default;

    /// <summary>Where the advance array sits; zero when there is none.</summary>
    private uint OffDx => Le.U32(_record, _at + HeaderSize(Options) - 4);

    /// <summary>The string when it is UTF-16; empty when it is single-byte.</summary>
    public ReadOnlySpan<char> Text => IsUnicode && CharCount != 0
        ? MemoryMarshal.Cast<byte, char>(_record.Slice((int)Le.U32(_record, _at + 12),
            CharCount * 2))
        : default;

    /// <summary>The string when it is single-byte; empty when it is UTF-16.</summary>
    public ReadOnlySpan<byte> AnsiText => !IsUnicode && CharCount != 0
        ? _record.Slice((int)Le.U32(_record, _at + 12), CharCount)
        : default;

    /// <summary>Whether a per-character advance array rides along.</summary>
    public bool HasDx => OffDx != 0 && CharCount > 0;

    /// <summary>The advances, two per character when <see cref="EtoPdy"/> is set.</summary>
    public ReadOnlySpan<int> Dx => HasDx
        ? Le.Cast<int>(_record, (int)OffDx,
            CharCount * ((Options & EtoPdy) != 0 ? 2 : 1))
        : default;
}
