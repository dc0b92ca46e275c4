/*
 * Reads and checks the fixed-layout binary records of an enhanced metafile: point lists, pens,
 * brushes, fonts, palettes, comments, regions and embedded bitmaps. Each ref struct wraps one
 * record's byte span and reads its fields at fixed little-endian offsets on demand, without
 * copying. A static Validate method pairs with each struct and returns a short error code, or null
 * when the record is usable. The property accessors do no bounds checks beyond those of the span
 * itself, so callers should construct a view only after its Validate has returned null. The region
 * and pen records hand their nested region or bitmap bytes to EmfRegionData and EmfDib, which
 * carry their own checks.
 */
using Lornetec.Metafile.Dib;
using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;
using System;
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Lornetec.Metafile.Emf;

/// <summary>An EMR_POLYLINE / POLYGON / POLYBEZIER record of 32-bit or 16-bit points.</summary>
internal readonly ref struct EmfPolyRecord(ReadOnlySpan<byte> b, bool points16)
{
    private readonly ReadOnlySpan<byte> b = b;
    /// <summary>
    /// The point count sits at offset 24 and the points start at 28. The count is checked against
    /// the configured limit before the record length is compared, so an oversized count reports the
    /// limit error.
    /// </summary>
    public static string? Validate(ReadOnlySpan<byte> b, bool points16, MetafileLimits limits)
    {
        if (b.Length < 28) return "record-too-short";
        uint c = Le.U32(b, 24);
        if (c > limits.MaxPolyPoints) return "count-exceeds-limit";
        // The product is computed as long so a huge count cannot overflow. For example, 3 points
        // in 16-bit form need 12 bytes from offset 28, so the record must hold at least 40 bytes.
        if (!Le.InRange(28, (long)c * (points16 ? 4 : 8), b.Length)) return "count-exceeds-record";
        return null;
    }

    public bool Is16 => points16;
    public RectL Bounds => RectL.Read(b, 8);
    public int Count => (int)Le.U32(b, 24);
    /// <summary>
    /// Only one of the two point views is populated; the one for the other width returns an empty
    /// span.
    /// </summary>
    public ReadOnlySpan<PointL> Points32 => Is16 ? default : Le.Cast<PointL>(b, 28, Count);
    public ReadOnlySpan<PointS> Points16 => Is16 ? Le.Cast<PointS>(b, 28, Count) : default;
}

/// <summary>An EMR_POLYPOLYLINE / POLYPOLYGON record of 32-bit or 16-bit points.</summary>
internal readonly ref struct EmfPolyPolyRecord(ReadOnlySpan<byte> b, bool points16)
{
    private readonly ReadOnlySpan<byte> b = b;
    public static string? Validate(ReadOnlySpan<byte> b, bool points16, MetafileLimits limits)
    {
        // Layout: polygon count at 24, total point count at 28, then one uint per polygon from
        // offset 32, then the points.
        if (b.Length < 32) return "record-too-short";
        uint polyCount = Le.U32(b, 24), count = Le.U32(b, 28);
        if (polyCount > limits.MaxPolyCount || count > limits.MaxPolyPoints)
            return "count-exceeds-limit";
        // Points follow the per-polygon counts. For example, 2 polygons place the points at 32 + 2
        // * 4 = 40.
        long pointsAt = 32L + (long)polyCount * 4;
        if (!Le.InRange(32, (long)polyCount * 4, b.Length) ||
            !Le.InRange(pointsAt, (long)count * (points16 ? 4 : 8), b.Length))
            return "count-exceeds-record";
        // The per-polygon counts are summed as long so many large uints cannot wrap. Counts {3, 4}
        // with a total of 7 pass; the same counts with a total of 6 fail.
        long sum = 0;
        foreach (uint n in Le.Cast<uint>(b, 32, (int)polyCount))
            sum += n;
        return sum > count ? "polypoly-count-sum" : null;
    }

    public bool Is16 => points16;
    public RectL Bounds => RectL.Read(b, 8);
    public int PolyCount => (int)Le.U32(b, 24);
    public int PointCount => (int)Le.U32(b, 28);
    public ReadOnlySpan<uint> Counts => Le.Cast<uint>(b, 32, PolyCount);
    /// <summary>
    /// Must match the pointsAt value computed in Validate, or the point views would read the wrong
    /// bytes.
    /// </summary>
    private int PointsAt => 32 + PolyCount * 4;
    public ReadOnlySpan<PointL> Points32 => Is16 ? default : Le.Cast<PointL>(b, PointsAt, PointCount);
    public ReadOnlySpan<PointS> Points16 => Is16 ? Le.Cast<PointS>(b, PointsAt, PointCount) : default;
}

/// <summary>An EMR_POLYDRAW / POLYDRAW16 record.</summary>
internal readonly ref struct EmfPolyDrawRecord(ReadOnlySpan<byte> b, bool points16)
{
    private readonly ReadOnlySpan<byte> b = b;
    public static string? Validate(ReadOnlySpan<byte> b, bool points16, MetafileLimits limits)
    {
        if (b.Length < 28) return "record-too-short";
        uint c = Le.U32(b, 24);
        if (c > limits.MaxPolyPoints) return "count-exceeds-limit";
        // Each point carries one extra type byte. For example, 5 points in 16-bit form need 5 * (4
        // + 1) = 25 bytes after offset 28.
        if (!Le.InRange(28, (long)c * ((points16 ? 4 : 8) + 1), b.Length))
            return "count-exceeds-record";
        return null;
    }

    public bool Is16 => points16;
    public int Count => (int)Le.U32(b, 24);
    public ReadOnlySpan<PointL> Points32 => Is16 ? default : Le.Cast<PointL>(b, 28, Count);
    public ReadOnlySpan<PointS> Points16 => Is16 ? Le.Cast<PointS>(b, 28, Count) : default;
    /// <summary>
    /// The type bytes follow the whole point array. With 5 points in 16-bit form they start at 28 +
    /// 20 = 48 and span 5 bytes.
    /// </summary>
    public ReadOnlySpan<byte> Types => b.Slice(28 + Count * (Is16 ? 4 : 8), Count);
}

/// <summary>An EMR_CREATEPEN record.</summary>
internal readonly ref struct EmfCreatePenRecord(ReadOnlySpan<byte> b)
{
    private readonly ReadOnlySpan<byte> b = b;
    /// <summary>
    /// 28 bytes cover every field read below, up to the colour at offset 24.
    /// </summary>
    public static string? Validate(ReadOnlySpan<byte> b) =>
        b.Length < 28 ? "record-too-short" : null;

    public uint Handle => Le.U32(b, 8);
    public uint Style => Le.U32(b, 12);
    public int Width => Le.I32(b, 16);
    public ColorRef Color => new(Le.U32(b, 24));
}

/// <summary>An EMR_EXTCREATEPEN record.</summary>
internal readonly ref struct EmfExtCreatePenRecord(ReadOnlySpan<byte> b)
{
    private readonly ReadOnlySpan<byte> b = b;
    public static string? Validate(ReadOnlySpan<byte> b, MetafileLimits limits)
    {
        // The fixed part ends at 52; the style-entry count sits at 48 and the entries start at 52.
        if (b.Length < 52) return "record-too-short";
        uint count = Le.U32(b, 48);
        // At most 1024 style entries are accepted, each 4 bytes wide.
        if (count > 1024 || !Le.InRange(52, (long)count * 4, b.Length))
            return "style-entries-out-of-range";
        // When the bitmap-info size at offset 16 is zero, the pen has no pattern bitmap and the
        // DIB checks are skipped. Otherwise the four offset/size fields at 12, 16, 20 and 24
        // describe it.
        return Le.U32(b, 16) == 0
            ? null
            : EmfDib.Validate(b, 12, 16, 20, 24, DibColorUsage.RgbColors, limits);
    }

    public uint Handle => Le.U32(b, 8);
    public uint Style => Le.U32(b, 28);
    public uint Width => Le.U32(b, 32);
    public uint BrushStyle => Le.U32(b, 36);
    public ColorRef Color => new(Le.U32(b, 40));
    public uint BrushHatch => Le.U32(b, 44);
    public ReadOnlySpan<uint> StyleEntries => Le.Cast<uint>(b, 52, (int)Le.U32(b, 48));
    public EmfDib Pattern => EmfDib.From(b, 12, 16, 20, 24, DibColorUsage.RgbColors);
}

/// <summary>An EMR_CREATEBRUSHINDIRECT record.</summary>
internal readonly ref struct EmfCreateBrushRecord(ReadOnlySpan<byte> b)
{
    private readonly ReadOnlySpan<byte> b = b;
    public static string? Validate(ReadOnlySpan<byte> b) =>
        b.Length < 24 ? "record-too-short" : null;

    public uint Handle => Le.U32(b, 8);
    public uint Style => Le.U32(b, 12);
    public ColorRef Color => new(Le.U32(b, 16));
    public uint Hatch => Le.U32(b, 20);
}

/// <summary>An EMR_CREATEDIBPATTERNBRUSHPT record.</summary>
internal readonly ref struct EmfDibBrushRecord(ReadOnlySpan<byte> b)
{
    private readonly ReadOnlySpan<byte> b = b;
    /// <summary>
    /// The colour-usage value is read from offset 12 and passed on, so the DIB check interprets the
    /// colour table the same way as the Usage property.
    /// </summary>
    public static string? Validate(ReadOnlySpan<byte> b, MetafileLimits limits) =>
        b.Length < 32
            ? "record-too-short"
            : EmfDib.Validate(b, 16, 20, 24, 28, (DibColorUsage)Le.U32(b, 12), limits);

    public uint Handle => Le.U32(b, 8);
    public DibColorUsage Usage => (DibColorUsage)Le.U32(b, 12);
    public EmfDib Pattern => EmfDib.From(b, 16, 20, 24, 28, Usage);
}

/// <summary>An EMR_EXTCREATEFONTINDIRECTW record.</summary>
internal readonly ref struct EmfFontRecord(ReadOnlySpan<byte> b)
{
    private readonly ReadOnlySpan<byte> b = b;
    /// <summary>Smallest valid record: 12-byte header + LOGFONTW.</summary>
    public const int MinSize = 104;

    /// <summary>
    /// Only the minimum length is checked; every field below lies within the first 104 bytes.
    /// </summary>
    public static string? Validate(ReadOnlySpan<byte> b) =>
        b.Length < MinSize ? "record-too-short" : null;

    public uint Handle => Le.U32(b, 8);
    public int Height => Le.I32(b, 12);
    public int Width => Le.I32(b, 16);
    public int Escapement => Le.I32(b, 20);
    public int Orientation => Le.I32(b, 24);
    public int Weight => Le.I32(b, 28);
    public bool Italic => b[32] != 0;
    public bool Underline => b[33] != 0;
    public bool StrikeOut => b[34] != 0;
    public byte CharSet => b[35];
    public byte Quality => b[38];
    public byte PitchAndFamily => b[39];

    /// <summary>The facename up to the first NUL, or all 32 UTF-16LE chars
    /// when there is none.</summary>
    public ReadOnlySpan<char> FaceName
    {
        get
        {
            // The 64 bytes at offset 40 are reinterpreted as 32 UTF-16 chars without copying.
            var face = MemoryMarshal.Cast<byte, char>(b.Slice(40, 64));
            int nul = face.IndexOf('\0');
            return nul < 0 ? face : face[..nul];
        }
    }
}

/// <summary>An EMR_CREATEPALETTE / SETPALETTEENTRIES record.</summary>
internal readonly ref struct EmfPaletteRecord(ReadOnlySpan<byte> b, bool setEntries)
{
    private readonly ReadOnlySpan<byte> b = b;
    public static string? Validate(ReadOnlySpan<byte> b, bool setEntries)
    {
        // A SETPALETTEENTRIES record has a start index at 12 and a uint count at 16, so its
        // entries begin at 20. A CREATEPALETTE record takes a 16-bit count from offset 14 and its
        // entries begin at 16.
        int hdr = setEntries ? 20 : 16;
        if (b.Length < hdr) return "record-too-short";
        // Widened to long so that count * 4 cannot overflow for a large uint count.
        long count = setEntries ? Le.U32(b, 16) : Le.U16(b, 14);
        return !Le.InRange(hdr, count * 4, b.Length) ? "palette-out-of-range" : null;
    }

    public uint Handle => Le.U32(b, 8);
    /// <summary>
    /// A created palette always starts at index 0.
    /// </summary>
    public int Start => setEntries ? (int)Le.U32(b, 12) : 0;
    public int Count => setEntries ? (int)Le.U32(b, 16) : Le.U16(b, 14);
    public ReadOnlySpan<uint> Entries =>
        Le.Cast<uint>(b, setEntries ? 20 : 16, Count);
}

/// <summary>An EMR_COMMENT record. Comments are length-validated so walking
/// cannot wedge on them.</summary>
internal readonly ref struct EmfCommentRecord(ReadOnlySpan<byte> b)
{
    private readonly ReadOnlySpan<byte> b = b;
    public const uint EmfPlusId = 0x2B464D45;   // "EMF+"
    public const uint PublicId = 0x43494447;    // "GDIC"
    /// <summary>
    /// A zero identifier is treated as spool only when the data holds at least 8 bytes; shorter
    /// zero-led data falls to Private.
    /// </summary>
    public const uint SpoolId = 0x00000000;

    public static string? Validate(ReadOnlySpan<byte> b)
    {
        if (b.Length < 12) return "record-too-short";
        // The data size at offset 8 must fit after the 12-byte header. This lets Data slice safely
        // and keeps a record walker from stepping past the record.
        return !Le.InRange(12, Le.U32(b, 8), b.Length) ? "comment-out-of-range" : null;
    }

    public ReadOnlySpan<byte> Data => b.Slice(12, (int)Le.U32(b, 8));
    /// <summary>
    /// Data shorter than 4 bytes yields uint.MaxValue, which matches no known ID and so classifies
    /// as Private.
    /// </summary>
    public uint Identifier => Data.Length < 4 ? uint.MaxValue : Le.U32(Data, 0);

    /// <summary>EMF+, public, spool, or private.</summary>
    public EmfCommentKind Kind =>
        Identifier switch
        {
            EmfPlusId => EmfCommentKind.EmfPlus,
            PublicId => EmfCommentKind.Public,
            SpoolId when Data.Length >= 8 => EmfCommentKind.Spool,
            _ => EmfCommentKind.Private,
        };

    /// <summary>Public comment type (GdiComment*); 0 when not a public comment.</summary>
    public uint PublicCommentType =>
        Kind == EmfCommentKind.Public && Data.Length >= 8
            ? Le.U32(Data, 4)
            : 0;

    /// <summary>The EMF+ payload after the 4-byte ID; empty otherwise.</summary>
    public ReadOnlySpan<byte> EmfPlusPayload =>
        Kind == EmfCommentKind.EmfPlus ? Data[4..] : default;
}

/// <summary>RGNDATAHEADER + RECT array (embedded at the offRgnData offset of
/// extselect/fillrgn/frameregion/paint records).</summary>
internal readonly ref struct EmfRegionData(ReadOnlySpan<byte> rgn)
{
    private readonly ReadOnlySpan<byte> rgn = rgn;
    /// <summary>Size of the RGNDATAHEADER; also the minimal region size.</summary>
    public const int HeaderSize = 32;

    public static string? Validate(ReadOnlySpan<byte> rgn, MetafileLimits limits)
    {
        // Layout: rectangle count at 8, bounds at 16, then 16-byte rectangles from offset 32.
        if (rgn.Length < HeaderSize) return "region-header-short";
        uint count = Le.U32(rgn, 8);
        if (count > limits.MaxRegionRects) return "count-exceeds-limit";
        // For example, 2 rectangles need 32 bytes after the 32-byte header, so the region must
        // span at least 64 bytes.
        if (!Le.InRange(HeaderSize, (long)count * 16, rgn.Length)) return "region-out-of-range";
        return null;
    }

    public bool IsEmpty => rgn.Length == 0;
    public RectL Bounds => RectL.Read(rgn, 16);
    /// <summary>
    /// An empty region, used when the record's region size is zero, yields no rectangles instead of
    /// reading the header.
    /// </summary>
    public ReadOnlySpan<RectL> Rects =>
        rgn.Length == 0
            ? default
            : Le.Cast<RectL>(rgn, HeaderSize, (int)Le.U32(rgn, 8));
}

/// <summary>EXTSELECTCLIPRGN, FILLRGN, FRAMERGN, or another region record
/// with bounds. All carry an embedded region at a fixed offset; FRAMERGN adds
/// a frame size before it.</summary>
internal readonly ref struct EmfRegionRecord(ReadOnlySpan<byte> b, EmfRecordType type)
{
    private readonly ReadOnlySpan<byte> b = b;
    /// <summary>
    /// Each pair gives the offset of the region-size field and the offset where the region bytes
    /// start. FRAMERGN's data sits 8 bytes later than FILLRGN's to make room for the frame size at
    /// 32.
    /// </summary>
    private static (int OffRgnAt, int Rgn) Offsets(EmfRecordType recordType) =>
        recordType switch
        {
            EmfRecordType.ExtSelectClipRgn => (8, 16),
            EmfRecordType.FillRgn => (24, 32),
            EmfRecordType.FrameRgn => (24, 40),
            _ => (24, 28),
        };

    public static string? Validate(ReadOnlySpan<byte> b, EmfRecordType type, MetafileLimits limits)
    {
        var (OffRgnAt, Rgn) = Offsets(type);
        // The record must reach at least the start of the region data; this also covers the size
        // field read next.
        if (b.Length < Rgn) return "record-too-short";
        uint cbRgnData = Le.U32(b, OffRgnAt);
        if (!Le.InRange(Rgn, cbRgnData, b.Length)) return "region-out-of-range";
        // A zero-size region is accepted without header checks, so EmfRegionData then sees an
        // empty span.
        return cbRgnData == 0 ? null : EmfRegionData.Validate(b.Slice(Rgn, (int)cbRgnData), limits);
    }

    /// <summary>
    /// EXTSELECTCLIPRGN has no bounds rectangle; its offset 12 holds the mode instead.
    /// </summary>
    public RectL Bounds => type == EmfRecordType.ExtSelectClipRgn ? default : RectL.Read(b, 8);

    /// <summary>ExtSelectClipRgn.iMode (RGN_*).</summary>
    public uint Mode => type == EmfRecordType.ExtSelectClipRgn ? Le.U32(b, 12) : 0;
    /// <summary>
    /// Only the fill and frame records carry a brush handle at offset 28; other types report 0.
    /// </summary>
    public uint BrushHandle => type is EmfRecordType.FillRgn or EmfRecordType.FrameRgn ? Le.U32(b, 28) : 0;
    public SizeL FrameSize => type == EmfRecordType.FrameRgn ? SizeL.Read(b, 32) : default;
    public EmfRegionData Region
    {
        get
        {
            var (OffRgnAt, Rgn) = Offsets(type);
            // The slice length comes from the same size field that Validate checked.
            return new(b.Slice(Rgn, (int)Le.U32(b, OffRgnAt)));
        }
    }
}

/// <summary>A device-independent bitmap: a BITMAPINFO + pixels, as carried
/// by the EMF bitmap records and pattern brushes.</summary>
internal readonly ref struct EmfDib(ReadOnlySpan<byte> info, ReadOnlySpan<byte> bits, DibColorUsage usage)
{
    private readonly ReadOnlySpan<byte> info = info;
    private readonly ReadOnlySpan<byte> bits = bits;
    public ReadOnlySpan<byte> Info => info;
    public ReadOnlySpan<byte> Bits => bits;
    public DibColorUsage Usage => usage;
    /// <summary>
    /// A DIB built by From with a zero bitmap-info size has an empty Info, so this distinguishes a
    /// missing pattern.
    /// </summary>
    public bool IsPresent => Info.Length > 0;

    /// <summary>Validate a DIB description at the given record offsets.</summary>
    public static string? Validate(ReadOnlySpan<byte> b,
        int offBmiAt, int cbBmiAt, int offBitsAt, int cbBitsAt,
        DibColorUsage usage, MetafileLimits limits, int scanRows = -1)
    {
        // The four arguments are field offsets within the record; the values read there are the
        // actual offsets and sizes of the bitmap info and pixel bits.
        uint o1 = Le.U32(b, offBmiAt), o2 = Le.U32(b, cbBmiAt);
        uint o3 = Le.U32(b, offBitsAt), o4 = Le.U32(b, cbBitsAt);
        // Both the info and the bits ranges must lie within the record before either is sliced.
        if (!Le.InRange(o1, o2, b.Length) || !Le.InRange(o3, o4, b.Length))
            return "offset-out-of-range";
        // Only the info bytes are handed to the header check, together with the bits size, so it
        // can compare the pixel data the header implies against the bytes present. The optional
        // scanRows is passed through unchanged.
        return DibHeader.Validate(b.Slice((int)o1, (int)o2), (int)o4, usage, limits, out _, scanRows);
    }

    public static EmfDib From(ReadOnlySpan<byte> b,
        int offBmiAt, int cbBmiAt, int offBitsAt, int cbBitsAt, DibColorUsage usage)
    {
        int cbBmi = (int)Le.U32(b, cbBmiAt);
        // A zero bitmap-info size means no bitmap, so the default DIB is returned and IsPresent is
        // false.
        if (cbBmi == 0) return default;
        return new(
            b.Slice((int)Le.U32(b, offBmiAt), cbBmi),
            b.Slice((int)Le.U32(b, offBitsAt), (int)Le.U32(b, cbBitsAt)),
            usage);
    }
}
