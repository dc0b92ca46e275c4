using Lornetec.Metafile.Dib;
using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.Emf;

/// <summary><c>SETDIBITSTODEVICE</c> (80): scans of pixels placed at the destination in their
/// own size, 1:1 per pixel. <c>STRETCHDIBITS</c> (81): the general source/destination rectangle
/// form, with a raster operation.</summary>
internal readonly ref struct EmfDibitsRecord
{
    /// <summary>
    /// Properties index without checks; they are only valid once Validate has accepted these bytes
    /// with the same stretch flag.
    /// </summary>
    private readonly ReadOnlySpan<byte> _record;
    private readonly bool _stretch;

    public EmfDibitsRecord(ReadOnlySpan<byte> record, bool stretch)
    {
        _record = record;
        _stretch = stretch;
    }

    /// <summary>Why the DIB cannot be dereferenced; <see langword="null"/> when safe.</summary>
    public static string? Validate(ReadOnlySpan<byte> record, bool stretch,
        MetafileLimits limits) =>
        record.Length < (stretch ? 80 : 76) ? "record-too-short"
            : Le.U32(record, 52) == 0 ? null
            : EmfDib.Validate(record, 48, 52, 56, 60, (DibColorUsage)Le.U32(record, 64), limits,
                // SETDIBITSTODEVICE decodes only its scan count of rows.
                (int)(stretch ? uint.MaxValue : Math.Min(Le.U32(record, 72), int.MaxValue)));

    /// <summary><see langword="true"/> for STRETCHDIBITS; <see langword="false"/> for SETDIBITSTODEVICE.</summary>
    public bool IsStretch => _stretch;

    public RectL Bounds => RectL.Read(_record, 8);
    public int XDest => Le.I32(_record, 24);
    public int YDest => Le.I32(_record, 28);
    public int XSrc => Le.I32(_record, 32);
    public int YSrc => Le.I32(_record, 36);
    public int CxSrc => Le.I32(_record, 40);
    public int CySrc => Le.I32(_record, 44);

    /// <summary>The raster operation; stretch form only, <c>0x00CC0020</c> (SRCCOPY) otherwise.</summary>
    public uint Rop => IsStretch ? Le.U32(_record, 68) : 0x00CC0020;

    /// <summary>
    /// Without a stretch the destination size is the source size, so pixels land 1:1.
    /// </summary>
    public int CxDest => IsStretch ? Le.I32(_record, 72) : CxSrc;
    public int CyDest => IsStretch ? Le.I32(_record, 76) : CySrc;

    /// <summary>The first scan line decoded; <c>SETDIBITSTODEVICE</c> form only, zero otherwise.</summary>
    public uint StartScan => IsStretch ? 0 : Le.U32(_record, 68);

    /// <summary>How many scan lines are decoded; <c>SETDIBITSTODEVICE</c> form only, zero otherwise.</summary>
    public uint ScanCount => IsStretch ? 0 : Le.U32(_record, 72);

    /// <summary>The pixels in the record's own layout.</summary>
    public EmfDib Source => EmfDib.From(_record, 48, 52, 56, 60, (DibColorUsage)Le.U32(_record, 64));
}
