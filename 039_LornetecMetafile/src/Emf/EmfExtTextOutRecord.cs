using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.Emf;

/// <summary>EMR_EXTTEXTOUTA (83) / EMR_EXTTEXTOUTW (84): bounds, graphics mode, scales
/// and one text block.</summary>
internal readonly ref struct EmfExtTextOutRecord
{
    /// <summary>
    /// Properties index without checks; they are only valid once Validate has accepted these bytes.
    /// </summary>
    private readonly bool _unicode;
    private readonly ReadOnlySpan<byte> _record;

    public EmfExtTextOutRecord(ReadOnlySpan<byte> record, bool unicode)
    {
        _unicode = unicode;
        _record = record;
    }

    /// <summary>Why the block cannot be decoded; <see langword="null"/> when safe. The text
    /// block sits at a fixed offset here.</summary>
    public static string? Validate(ReadOnlySpan<byte> record, bool unicode,
        MetafileLimits limits) =>
        record.Length < 36 ? "record-too-short"
            : EmfText.Validate(record, 36, unicode, limits);

    public RectL Bounds => RectL.Read(_record, 8);
    public uint GraphicsMode => Le.U32(_record, 24);
    public float XScale => Le.F32(_record, 28);
    public float YScale => Le.F32(_record, 32);
    public EmfText Text => new(_record, 36, _unicode);
}
