using Lornetec.Metafile.Dib;
using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.Emf;

/// <summary>EMR_BITBLT (76) and EMR_STRETCHBLT (77): destination rectangle, ROP code,
/// source transform and coordinates, background colour, and a DIB source.</summary>
internal readonly ref struct EmfBltRecord
{
    /// <summary>
    /// The span is held without copying, so every property reads straight from the caller's buffer
    /// and is only in bounds after Validate has returned null for the same bytes and type.
    /// </summary>
    private readonly ReadOnlySpan<byte> _record;
    private readonly EmfRecordType _type;

    public EmfBltRecord(ReadOnlySpan<byte> record, EmfRecordType type)
    {
        _record = record;
        _type = type;
    }

    /// <summary>Why the captures cannot be dereferenced; <see langword="null"/> when safe.
    /// A record without a bitmap is safe.</summary>
    public static string? Validate(ReadOnlySpan<byte> record, EmfRecordType type,
        MetafileLimits limits) =>
        record.Length < (type == EmfRecordType.BitBlt ? 100 : 108) ? "record-too-short"
            : Le.U32(record, 88) != 0 ? EmfDib.Validate(record, 84, 88, 92, 96,
                (DibColorUsage)Le.U32(record, 80), limits)
            : null;

    public EmfRecordType Type => _type;
    public RectL Bounds => RectL.Read(_record, 8);
    public int XDest => Le.I32(_record, 24);
    public int YDest => Le.I32(_record, 28);
    public int CxDest => Le.I32(_record, 32);
    public int CyDest => Le.I32(_record, 36);

    /// <summary>The ternary ROP code: <c>0x00CC0020</c> SRCCOPY, <c>0x00660046</c> SRCINVERT,
    /// <c>0x00EE0086</c> SRCPAINT, the blackness/whiteness fills, and the like.</summary>
    public uint Operation => Le.U32(_record, 40);

    public int XSrc => Le.I32(_record, 44);
    public int YSrc => Le.I32(_record, 48);

    /// <summary>The source coordinate system's transform.</summary>
    public XForm SrcTransform => XForm.Read(_record, 52);

    /// <summary>The source DC's background colour.</summary>
    public ColorRef SrcBkColor => new(Le.U32(_record, 76));

    /// <summary>
    /// BitBlt carries no source extent and the record is 100 bytes long, so the source size is
    /// taken as the destination size; only StretchBlt has the two extra fields at 100 and 104.
    /// </summary>
    public int CxSrc => Type == EmfRecordType.BitBlt ? CxDest : Le.I32(_record, 100);
    public int CySrc => Type == EmfRecordType.BitBlt ? CyDest : Le.I32(_record, 104);

    /// <summary>The embedded source; <see cref="EmfDib.ByteCount"/> is zero when there is none.</summary>
    public EmfDib Source => EmfDib.From(_record, 84, 88, 92, 96, (DibColorUsage)Le.U32(_record, 80));
}
