using Lornetec.Metafile.Dib;
using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.Emf;

/// <summary>EMR_PLGBLT (93): destination only as the three corners of a parallelogram
/// (upper-left, upper-right, lower-left), with a DIB source and a DIB mask.</summary>
internal readonly ref struct EmfPlgBltRecord
{
    /// <summary>
    /// Properties index without checks; they are only valid once Validate has accepted these bytes.
    /// </summary>
    private readonly ReadOnlySpan<byte> _record;

    public EmfPlgBltRecord(ReadOnlySpan<byte> record) => _record = record;

    /// <summary>Why the captures cannot be dereferenced; <see langword="null"/> when safe.</summary>
    public static string? Validate(ReadOnlySpan<byte> record, MetafileLimits limits) =>
        record.Length < 140 ? "record-too-short"
            : (Le.U32(record, 100) == 0 ? null : EmfDib.Validate(record, 96, 100, 104, 108,
                (DibColorUsage)Le.U32(record, 92), limits))
                ?? (Le.U32(record, 128) == 0 ? null : EmfDib.Validate(record, 124, 128, 132, 136,
                    (DibColorUsage)Le.U32(record, 120), limits));

    public RectL Bounds => RectL.Read(_record, 8);
    /// <summary>
    /// Three PointL values of 8 bytes each fill offsets 24 to 47, which the 140-byte minimum
    /// covers.
    /// </summary>
    public ReadOnlySpan<PointL> Parallelogram => Le.Cast<PointL>(_record, 24, 3);

    /// <summary>The source; <see cref="EmfDib.ByteCount"/> is zero when there is none.</summary>
    public EmfDib Source => EmfDib.From(_record, 96, 100, 104, 108,
        (DibColorUsage)Le.U32(_record, 92));
}
