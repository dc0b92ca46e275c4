using Lornetec.Metafile.Dib;
using Lornetec.Metafile.Emf;
using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.Wmf;

/// <summary>The fixed 18-byte header of both WMF containers (MS-WMF §2.3.3.1).</summary>
internal readonly record struct WmfMetaHeader(
    ushort Type,
    ushort HeaderSizeWords,
    ushort Version,
    uint SizeWords,
    ushort NumberOfObjects,
    uint MaxRecordWords)
{
    public const int Size = 18;

    public const string TooShort = "wmf-header-short";
    public const string BadType = "wmf-header-type";
    public const string BadHeaderSize = "wmf-header-size";

    public static bool Sniff(ReadOnlySpan<byte> data) =>
        data.Length >= Size &&
        (Le.U16(data, 0) is 1 or 2) &&
        Le.U16(data, 2) == 9 &&
        Le.U16(data, 4) is 0x0100 or 0x0300;

    public static string? TryParse(ReadOnlySpan<byte> data, out WmfMetaHeader header)
    {
        header = default;
        if (data.Length < Size)
        {
            return TooShort;
        }

        ushort type = Le.U16(data, 0);
        if (type is not (1 or 2))
        {
            return BadType;
        }

        ushort hs = Le.U16(data, 2);
        // The header size is counted in words; it must cover the 18 fixed bytes and sit inside the
        // data.
        if (hs < 9 || hs * 2 > data.Length)
        {
            return BadHeaderSize;
        }

        header = new WmfMetaHeader(
            type,
            hs,
            Le.U16(data, 4),
            Le.U16(data, 6) | ((uint)Le.U16(data, 8) << 16),
            Le.U16(data, 10),
            Le.U16(data, 12) | ((uint)Le.U16(data, 14) << 16));
        return null;
    }
}

/// <summary>
/// One WMF record: u32 size-in-words, u16 function, then params (MS-WMF §2.3.1.4).
/// Everything else is a cursor and accessors for this shape.
/// </summary>
internal readonly ref struct WmfRecord
{
    /// <summary>Record header: u32 size-in-words + u16 function.</summary>
    public const int HeaderSize = 6;

    public WmfRecord(ushort function, int offset, ReadOnlySpan<byte> bytes)
    {
        Function = function;
        Offset = offset;
        Bytes = bytes;
    }

    public ushort Function { get; }
    public int Offset { get; }
    public ReadOnlySpan<byte> Bytes { get; }
    public ReadOnlySpan<byte> Params => Bytes[HeaderSize..];
    public WmfRecordType Kind => (WmfRecordType)Function;
}

/// <summary>
/// Record walk over a span already trimmed by the header's MaxRecordWords: read
/// until a record's function is zero (META_EOF) or the bytes run out. The walk
/// stops at the first bad record; consumers check <see cref="Stop"/> when the
/// loop ends to learn why.
/// </summary>
internal ref struct WmfRecordReader
{
    private readonly ReadOnlySpan<byte> _records;
    private readonly int _baseOffset, _maxRecords;
    private int _pos;

    public WmfRecordReader(ReadOnlySpan<byte> records, int baseOffset, int maxRecords)
    {
        _records = records;
        _baseOffset = baseOffset;
        _maxRecords = maxRecords;
    }

    /// <summary>Why the walk stopped; consumers check this when <see cref="TryRead"/> returns false.</summary>
    public WalkStop Stop { readonly get; private set; }

    /// <summary>Byte offset of the next record; the extent of what has been consumed.</summary>
    public readonly int Position => _baseOffset + _pos;

    /// <summary>Records yielded so far.</summary>
    public int Count { readonly get; private set; }

    /// <summary>Bytes past the META_EOF record. Zero after any other stop.</summary>
    public readonly int TrailingBytes =>
        Stop == WalkStop.EndOfFile ? _records.Length - _pos : 0;

    public bool TryRead(out WmfRecord record)
    {
        record = default;
        // Once stopped, the walk stays stopped, so Stop keeps the first reason.
        if (Stop != WalkStop.None)
        {
            return false;
        }

        int remaining = _records.Length - _pos;
        if (remaining == 0)
        {
            Stop = WalkStop.EndOfData;
            return false;
        }

        if (remaining < WmfRecord.HeaderSize)
        {
            Stop = WalkStop.TruncatedHeader;
            return false;
        }

        uint sizeWords = Le.U32(_records, _pos);
        ushort function = Le.U16(_records, _pos + 4);

        // A record is at least its own six bytes, and exactly as long as its word count says.
        if (sizeWords < 3)          // header alone is 3 words
        {
            Stop = WalkStop.RecordTooSmall;
            return false;
        }

        // Compared in words so an odd leftover byte can never count as part of a record; 3 words
        // is already proven above, so the size below cannot go negative.
        if (sizeWords > (uint)remaining / 2)
        {
            Stop = WalkStop.RecordOverrun;
            return false;
        }

        // The cap is tested only after the record is known to fit, so a file with exactly
        // _maxRecords good records ends on EndOfData or EndOfFile, not TooManyRecords.
        if (Count >= _maxRecords)
        {
            Stop = WalkStop.TooManyRecords;
            return false;
        }

        // sizeWords is at most remaining / 2 here, so doubling it fits in an int; checked still
        // throws rather than wraps if that bound is ever loosened.
        int size = checked((int)sizeWords * 2);
        // The slice runs from the record's own header, so Params always begins six bytes in and is
        // never negative in length after the size checks.
        record = new WmfRecord(function, _baseOffset + _pos, _records.Slice(_pos, size));
        _pos += size;
        Count++;

        // META_EOF (0x0000): nothing follows it
        if (function == 0)
        {
            Stop = WalkStop.EndOfFile;
        }

        return true;
    }
}

/// <summary>META_EXTTEXTOUT record body: y, x, length, options, optional rect, text, optional dx[] (MS-WMF §2.3.3.3).</summary>
internal readonly ref struct WmfExtTextOutRecord
{
    public const ushort EtoOpaque = 0x0002;
    public const ushort EtoClipped = 0x0004;

    // Dx carries an x,y advance pair per character instead of a single x advance.
    public const ushort EtoPdy = 0x2000;

    private readonly ReadOnlySpan<byte> _p;   // the record's param bytes

    public WmfExtTextOutRecord(ReadOnlySpan<byte> p) => _p = p;

    /// <summary>Offset of the text bytes: past x/y/len/options, plus the rect when clipped or opaque.</summary>
    private static int TextStart(ushort options) => (options & (EtoClipped | EtoOpaque)) == 0 ? 8 : 16;

    /// <summary>Null when the text sits inside the parameter block.</summary>
    public static string? Validate(ReadOnlySpan<byte> p)
    {
        if (p.Length < 8)
        {
            return "record-too-short";
        }

        ushort length = Le.U16(p, 4);
        // Text starts at 8 without a rect and 16 with one; a rect flag on an 8-byte body therefore
        // fails here even with zero-length text.
        return Le.InRange(TextStart(Le.U16(p, 6)), length, p.Length) ? null : "text-out-of-range";
    }

    // Accessors after Validate only.
    public short Y => Le.I16(_p, 0);
    public short X => Le.I16(_p, 2);
    public int Length => Le.U16(_p, 4);
    public ushort Options => Le.U16(_p, 6);

    /// <summary>The clip rect is present when the writer asked for either clipping or an opaque background.</summary>
    public bool HasRect => (Options & (EtoClipped | EtoOpaque)) != 0;
    public (short Left, short Top, short Right, short Bottom) Rect =>
        HasRect ? (Le.I16(_p, 8), Le.I16(_p, 10), Le.I16(_p, 12), Le.I16(_p, 14)) : default;

    public ReadOnlySpan<byte> Text => _p.Slice(TextStart(Options), Length);

    /// <summary>Per-character advances (pairs with ETO_PDY); the writer pads the string to a word boundary first.</summary>
    public ReadOnlySpan<short> Dx
    {
        get
        {
            // The string is padded to an even length, so 3 text bytes put dx at TextStart + 4.
            int at = TextStart(Options) + ((Length + 1) & ~1);
            // With ETO_PDY each character has two shorts, so 5 characters need 10 shorts, 20
            // bytes.
            int count = Length * ((Options & EtoPdy) != 0 ? 2 : 1);
            // A dx array that does not fully fit, or zero-length text, yields an empty span rather
            // than a partial read.
            if (!Le.InRange(at, 2L * count, _p.Length) || Length <= 0)
            {
                return default;
            }

            return Le.Cast<short>(_p, at, count);
        }
    }
}

/// <summary>META_TEXTOUT record body: string, y, x (MS-WMF §2.3.3.2).</summary>
internal readonly ref struct WmfTextOutRecord
{
    private readonly ReadOnlySpan<byte> _p;

    public WmfTextOutRecord(ReadOnlySpan<byte> p) => _p = p;

    /// <summary>Null when the string and its trailing y,x sit inside the parameter block.</summary>
    public static string? Validate(ReadOnlySpan<byte> p)
    {
        if (p.Length < 2)
        {
            return "record-too-short";
        }

        int alignedLength = (Le.U16(p, 0) + 1) & ~1;    // padded to a word boundary
        // Validates the padded string plus the 4-byte y,x pair, so a 3-byte string needs 2 + 4 + 4
        // = 10 parameter bytes.
        return Le.InRange(2, alignedLength + 4L, p.Length) ? null : "text-out-of-range";
    }

    public int Length => Le.U16(_p, 0);
    public ReadOnlySpan<byte> Text => _p.Slice(2, Length);

    // The y,x pair follows the padded string.
    private int PointOffset => 2 + ((Length + 1) & ~1);
    public short Y => Le.I16(_p, PointOffset);
    public short X => Le.I16(_p, PointOffset + 2);
}

/// <summary>META_POLYGON / META_POLYLINE record body: Count, then Count points (MS-WMF §2.3.3.9/10).</summary>
internal readonly ref struct WmfPolyRecord
{
    private readonly ReadOnlySpan<byte> _p;

    public WmfPolyRecord(ReadOnlySpan<byte> p) => _p = p;

    /// <summary>Null when every declared point fits in the parameter block.</summary>
    public static string? Validate(ReadOnlySpan<byte> p)
    {
        if (p.Length < 2)
        {
            return "record-too-short";
        }

        short count = Le.I16(p, 0);
        if (count < 0)
        {
            return "negative-count";
        }

        // Each point is two shorts; the count is widened to long so the multiplication cannot
        // overflow.
        return Le.InRange(2, (long)count * 4, p.Length) ? null : "count-exceeds-record";
    }

    public int Count => Le.I16(_p, 0);
    public ReadOnlySpan<PointS> Points => Le.Cast<PointS>(_p, 2, Count);
}

/// <summary>META_POLYPOLYGON record body (MS-WMF §2.3.3.5): Polys, then Polys ushort
/// point counts, then the points
/// polygon by polygon back to back.</summary>
internal readonly ref struct WmfPolyPolygonRecord
{
    private readonly ReadOnlySpan<byte> _p;

    public WmfPolyPolygonRecord(ReadOnlySpan<byte> p) => _p = p;

    /// <summary>Null when the declared counts fit in the parameter block.</summary>
    public static string? Validate(ReadOnlySpan<byte> p)
    {
        if (p.Length < 2)
        {
            return "record-too-short";
        }

        ushort polys = Le.U16(p, 0);
        // The count array has to fit before it is summed, or the Cast below would read past the
        // block.
        if (!Le.InRange(2, (long)polys * 2, p.Length))
        {
            return "count-exceeds-record";
        }

        // Summed as long: up to 65535 polygons of 65535 points each exceed int.
        long points = 0;
        foreach (ushort c in Le.Cast<ushort>(p, 2, polys))
        {
            points += c;
        }

        // Points start after the count array, so 2 polygons put them at 2 + 4 = 6.
        return Le.InRange(2 + (long)polys * 2, points * 4, p.Length)
            ? null
            : "count-exceeds-record";
    }

    public int PolyCount => Le.U16(_p, 0);
    public ReadOnlySpan<ushort> Counts => Le.Cast<ushort>(_p, 2, PolyCount);

    /// <summary>Every polygon's points in one array; walk it with successive Counts.</summary>
    public ReadOnlySpan<PointS> Points
    {
        get
        {
            // An int is enough here because Validate has already bounded the total by the span's
            // length.
            int total = 0;
            foreach (ushort c in Counts)
            {
                total += c;
            }

            return Le.Cast<PointS>(_p, 2 + PolyCount * 2, total);
        }
    }
}

/// <summary>META_ESCAPE record body: escape function, byte count, escape data. Comment
/// escapes can carry chunks of an embedded EMF stream.</summary>
internal readonly ref struct WmfEscapeRecord
{
    private readonly ReadOnlySpan<byte> _p;

    public WmfEscapeRecord(ReadOnlySpan<byte> p) => _p = p;

    /// <summary>
    /// Structural validation: the escape data has to fit the parameter block and an
    /// embedded chunk's header has to be in range.
    /// </summary>
    public static string? Validate(ReadOnlySpan<byte> p)
    {
        if (p.Length < 4)
        {
            return "record-too-short";
        }

        if (!Le.InRange(4, Le.U16(p, 2), p.Length))
        {
            return "escape-out-of-range";
        }

        var esc = new WmfEscapeRecord(p);
        // Data is 34 bytes of chunk header before the chunk bytes; the size at offset 22 must fit
        // what follows it, so EmbeddedEmfChunk's slice cannot overrun. Escapes that are not WMFC
        // chunks pass once their data fits.
        return esc.IsEmbeddedEmfChunk && esc.Data.Length >= 34 &&
               Le.U32(esc.Data, 22) <= esc.Data.Length - 34
            ? null
            : esc.IsEmbeddedEmfChunk
                ? "escape-out-of-range"
                : null;
    }

    public ushort EscapeFunction => Le.U16(_p, 0);
    public ReadOnlySpan<byte> Data => _p.Slice(4, Le.U16(_p, 2));

    /// <summary>The comment's stream identifier, or 0 when the escape carries no framing we recognize.</summary>
    public uint CommentIdentifier => EscapeFunction == WmfRecordTypes.EscapeMfComment && Data.Length >= 4
        ? Le.U32(Data, 0)
        : 0;

    /// <summary>Carries chunks of an embedded EMF stream (chunk header follows).</summary>
    public bool IsEmbeddedEmfChunk => CommentIdentifier == WmfRecordTypes.WmfcIdentifier;

    /// <summary>The comment record count of the embedded stream.</summary>
    public uint ChunkCount => IsEmbeddedEmfChunk ? Le.U32(Data, 18) : 0;

    /// <summary>Bytes of the embedded EMF left past this chunk.</summary>
    public uint RemainingBytes => IsEmbeddedEmfChunk ? Le.U32(Data, 26) : 0;
    public uint EmbeddedEmfSize => IsEmbeddedEmfChunk ? Le.U32(Data, 30) : 0;
    /// <summary>
    /// Only safe after Validate, which has proven the offset-22 length fits inside Data past its
    /// 34-byte header.
    /// </summary>
    public ReadOnlySpan<byte> EmbeddedEmfChunk => IsEmbeddedEmfChunk
        ? Data.Slice(34, (int)Le.U32(Data, 22))
        : default;
}

/// <summary>
/// META_CREATEFONTINDIRECT parameters (MS-WMF §2.3.11.1): the logical font's fixed
/// fields and a null-terminated ANSI face name (up to 32 bytes).
/// </summary>
internal readonly ref struct WmfFontRecord
{
    private readonly ReadOnlySpan<byte> _p;

    public WmfFontRecord(ReadOnlySpan<byte> p) => _p = p;

    /// <summary>Null when the logfont's fixed fields fit; the face name is bounded by 32 bytes regardless.</summary>
    public static string? Validate(ReadOnlySpan<byte> p) =>
        p.Length < 18 ? "record-too-short" : null;

    public short Height => Le.I16(_p, 0);         // possibly negative
    public short Width => Le.I16(_p, 2);          // 0 = default
    public short Escapement => Le.I16(_p, 4);     // rotation in tenths of a degree
    public short Orientation => Le.I16(_p, 6);
    public short Weight => Le.I16(_p, 8);         // 400 = normal, 700 = bold

    /// <summary>Italic when nonzero.</summary>
    public bool Italic => _p[10] != 0;

    /// <summary>Underlined when nonzero.</summary>
    public bool Underline => _p[11] != 0;

    /// <summary>Struck out when nonzero.</summary>
    public bool StrikeOut => _p[12] != 0;

    public byte CharSet => _p[13];

    /// <summary>The 32-byte field, NUL-terminated when shorter; an unterminated field carries the whole bound.</summary>
    public ReadOnlySpan<byte> FaceName
    {
        get
        {
            // Clamped to the span, so a record that stops inside the face-name field yields a
            // shorter name rather than throwing; one ending before byte 18 was already refused by
            // Validate.
            ReadOnlySpan<byte> @field = _p[18..Math.Min(_p.Length, 50)];
            int end = @field.IndexOf((byte)0);
            return end < 0 ? @field : @field[..end];
        }
    }
}

/// <summary>DIB records (MS-WMF §2.3.1.4) and their parameter layouts (§2.3.1.7).</summary>
internal readonly ref struct WmfDibRecord
{
    private readonly WmfRecordType _type;
    private readonly bool _hasBitmap;            // SetDIBitsToDevice only: a function-only record is a size check
    private readonly ReadOnlySpan<byte> _p;     // the record's parameter bytes

    public WmfDibRecord(ReadOnlySpan<byte> p, WmfRecordType type, bool hasBitmap)
    {
        _type = type;
        _hasBitmap = hasBitmap;
        _p = p;
    }

    /// <summary>Where the packed DIB sits in the record's parameter bytes.</summary>
    public static int DibOffset(WmfRecordType type) => type switch
    {
        WmfRecordType.DibBitBlt => 14 + 2,
        WmfRecordType.DibStretchBlt => 18 + 2,
        WmfRecordType.StretchDib => 20 + 2,
        WmfRecordType.SetDibToDev => 16 + 2,
        WmfRecordType.DibCreatePatternBrush => 2 + 2,  // u16 style, u16 usage
        _ => -1,
    };

    /// <summary>Whether a SetDIBitsToDevice record carries bitmap data, judged from its
    /// own size field.</summary>
    public static bool HasBitmap(ushort function, int recordBytes) =>
        recordBytes / 2 != (function >> 8) + 3;

    /// <summary>Structural validation of the packed DIB (or BITMAP16) these records carry.</summary>
    public static string? Validate(
        ReadOnlySpan<byte> p,
        WmfRecordType type,
        bool hasBitmap,
        MetafileLimits limits)
    {
        int offset = DibOffset(type);

        // A record without bitmap data is a bare size check.
        if (!hasBitmap && type != WmfRecordType.DibCreatePatternBrush)
        {
            return p.Length >= offset + 2
                ? null
                : "record-too-short";
        }

        if (p.Length < offset)
        {
            return "record-too-short";
        }

        DibColorUsage usage = type switch
        {
            WmfRecordType.SetDibToDev => (DibColorUsage)Le.U16(p, 0),
            WmfRecordType.DibCreatePatternBrush => (DibColorUsage)Le.U16(p, 2),
            WmfRecordType.StretchDib => (DibColorUsage)Le.U16(p, 4),
            _ => DibColorUsage.RgbColors,
        };

        // Style 3 marks a BITMAP16 pattern rather than a packed DIB, which needs the other layout
        // check.
        if (type == WmfRecordType.DibCreatePatternBrush && Le.U16(p, 0) == 3)
        {
            return WmfBitmap16.Validate(p[offset..]);
        }

        // Only SetDIBitsToDevice carries a start scan line; -1 tells the DIB check there is none.
        int startScan = type == WmfRecordType.SetDibToDev ? Le.U16(p, 2) : -1;
        return DibHeader.ValidatePacked(
            p[offset..],
            usage,
            limits,
            out _,
            startScan);
    }

    public bool HasDib => _hasBitmap || _type == WmfRecordType.DibCreatePatternBrush;

    /// <summary>Pattern brushes and SetDIBitsToDevice carry no rop; their leading
    /// fields would misread as one.</summary>
    public uint Rop => _type is WmfRecordType.DibCreatePatternBrush or WmfRecordType.SetDibToDev
        ? 0
        : Le.U32(_p, 0);

    public ReadOnlySpan<byte> PackedDib => HasDib
        ? _p[DibOffset(_type)..]
        : default;
}

/// <summary>BITMAP16 structural checks (MS-WMF §2.2.2.1).</summary>
internal static class WmfBitmap16
{
    /// <summary>The 10-byte header plus the bits it describes; null when they fit the span.</summary>
    public static string? Validate(ReadOnlySpan<byte> b)
    {
        if (b.Length < 10)
        {
            return "record-too-short";
        }

        short width = Le.I16(b, 4);
        short height = Le.I16(b, 6);
        if (width < 0 || height < 0)
        {
            return "negative-count";
        }

        // Width times height is widened to long; zero by anything needs no bits and passes.
        return Le.InRange(10, (long)width * height, b.Length)
            ? null
            : "bitmap16-out-of-range";
    }
}

/// <summary>WMF record type codes, keyed with their names; anything else is META_0xNNNN.</summary>
internal static class WmfRecordTypes
{
    public const ushort Escape = (ushort)WmfRecordType.Escape;
    public const ushort EscapeMfComment = 0x000F;        // MFCOMMENT
    public const uint WmfcIdentifier = 0x43464D57;  // 'W','M','F','C', little-endian

    /// <summary>
    /// Built once from the enum; two members sharing a value would make ToDictionary throw here.
    /// </summary>
    private static readonly Dictionary<ushort, string> Names =
        Enum.GetValues<WmfRecordType>().ToDictionary(
            t => (ushort)t, t => t.ToString().ToUpperInvariant());

    public static bool IsKnown(ushort function) => Names.ContainsKey(function);
    public static string Name(ushort function) => Names.TryGetValue(function, out string? n)
        ? n
        : $"META_0x{function:X4}";
}
