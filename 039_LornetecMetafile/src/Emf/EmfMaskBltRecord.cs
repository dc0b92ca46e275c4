using Lornetec.Metafile.Dib;
using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.Emf;

/// <summary>EMR_MASKBLT (78): destination rectangle, ROP, a DIB source and a DIB mask.</summary>
internal readonly ref struct EmfMaskBltRecord
{
    /// <summary>
    /// Properties index without checks; they are only valid once Validate has accepted these bytes.
    /// </summary>
    private readonly ReadOnlySpan<byte> _record;

    public EmfMaskBltRecord(ReadOnlySpan<byte> record) => _record = record;

    /// <summary>Why the captures cannot be dereferenced; <see langword="null"/> when safe.
    /// The source is checked first, then the mask.</summary>
    public static string? Validate(ReadOnlySpan<byte> record, MetafileLimits limits) =>
        record.Length < 128 ? "record-too-short"
            : (Le.U32(record, 88) == 0 ? null : EmfDib.Validate(record, 84, 88, 92, 96,
                (DibColorUsage)Le.U32(record, 80), limits))
                ?? (Le.U32(record, 116) == 0 ? null : EmfDib.Validate(record, 112, 116, 120, 124,
                    (DibColorUsage)Le.U32(record, 108), limits));

    public RectL Bounds => RectL.Read(_record, 8);
    public int XDest => Le.I32(_record, 24);
    public int YDest => Le.I32(_record, 28);
    public int CxDest => Le.I32(_record, 32);
    public int CyDest => Le.I32(_record, 36);
    public uint Rop => Le.U32(_record, 40);

    /// <summary>The source; <see cref="EmfDib.ByteCount"/> is zero when there is none.</summary>
    public EmfDib Source => EmfDib.From(_record, 84, 88, 92, 96,
        (DibColorUsage)Le.U32(_record, 80));

    /// <summary>The mask; <see cref="EmfDib.ByteCount"/> is zero when absent.</summary>
    public EmfDib Mask => EmfDib.From(_record, 112, 116, 120, 124,
        (DibColorUsage)Le.U32(_record, 108));
}
