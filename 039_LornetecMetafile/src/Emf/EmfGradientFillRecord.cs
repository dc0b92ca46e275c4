/*
 * Reads an EMR_GRADIENTFILL record at fixed offsets and exposes its vertex bytes and mesh index
 * words. Validate checks counts and mode; Vertices and Shapes slice by the stored counts with no
 * checks of their own.
 */
using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.Emf;

/// <summary>EMR_GRADIENTFILL (118): <c>nVertex</c> 16-byte <c>TRIVERTEX</c>s followed by
/// <c>nMesh</c> rectangle or triangle index items.</summary>
internal readonly ref struct EmfGradientFillRecord
{
    private readonly ReadOnlySpan<byte> _record;

    public EmfGradientFillRecord(ReadOnlySpan<byte> record) => _record = record;

    /// <summary>Mesh items are three indices in triangle mode (2), two in the rectangle modes.</summary>
    public static string? Validate(ReadOnlySpan<byte> record, MetafileLimits limits)
    {
        if (record.Length < 36)
        {
            return "record-too-short";
        }

        uint nVertex = Le.U32(record, 24);
        uint nMesh = Le.U32(record, 28);
        uint mode = Le.U32(record, 32);
        if (mode > 2)
        {
            return "gradient-mode";
        }

        // Capping both counts bounds the byte total computed below.
        if (nVertex > (uint)limits.MaxPolyPoints || nMesh > (uint)limits.MaxPolyPoints)
        {
            return "count-exceeds-limit";
        }

        ulong vertexBytes = nVertex * 16ul;
        ulong meshEntries = nMesh;
        int perEntryBytes = mode == 2 ? 3 * 4 : 2 * 4;
        // Example: mode 2, three vertices, one triangle gives 48 + 12 = 60 bytes, which must fit
        // in the record starting at offset 36.
        long span = (long)vertexBytes + (long)meshEntries * perEntryBytes;
        return !Le.InRange(36, span, record.Length) ? "count-exceeds-record" : null;
    }

    public RectL Bounds => RectL.Read(_record, 8);
    public int VertexCount => (int)Le.U32(_record, 24);
    public int ShapeCount => (int)Le.U32(_record, 28);
    public uint Mode => Le.U32(_record, 32);

    public ReadOnlySpan<byte> Vertices => _record.Slice(36, VertexCount * 16);

    /// <summary>
    /// The index words begin right after the vertex array, three per item in mode 2 and two
    /// otherwise.
    /// </summary>
    public ReadOnlySpan<uint> Shapes =>
        Le.Cast<uint>(_record, 36 + VertexCount * 16, ShapeCount *
            (Mode == 2 ? 3 : 2));
}
