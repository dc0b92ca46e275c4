using System.IO.Compression;
using System.Text.Json;

namespace Lornetec.Bind.Text;

/// <summary>
/// Whole-object JSON I/O for <see cref="TextAlignment"/> (plan 3.3.3 (a)).
/// Blocks travel as a flat <c>int[]</c> — <c>[oldStart, newStart, length, kind, ...]</c> — like
/// every other sidecar codec, but here (a) the kind travels as its number, so plain web-default
/// options suffice and no enum converter is needed, and
/// (b) carries a format-version field, for the same reason <see cref="MarkInventoryJson"/> does.
/// <b>Byte-range spans can never ride this blob</b>
/// — <see cref="AlignedBlock"/> deliberately has no span fields (plan 3.3.2).
/// </summary>
public static class TextAlignmentJson
{
    public const int FormatVersion = 1;

    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    public static void Write(TextAlignment alignment, Stream stream)
    {
        // Four ints per block, in the order Read unpacks them: three blocks give twelve ints, with
        // block i at 4i to 4i+3. An empty alignment writes an empty array.
        var flat = new int[alignment.Blocks.Count * 4];
        for (int i = 0; i < alignment.Blocks.Count; i++)
        {
            var b = alignment.Blocks[i];
            (flat[4 * i], flat[4 * i + 1], flat[4 * i + 2], flat[4 * i + 3]) =
                (b.OldStart, b.NewStart, b.Length, (int)b.Kind);
        }

        // leaveOpen keeps the caller's stream open. The using declaration disposes the GZip stream
        // at method end, and that writes the GZip trailer.
        using var gzip = new GZipStream(stream, CompressionLevel.Optimal, leaveOpen: true);
        JsonSerializer.Serialize(gzip, new Envelope(
            FormatVersion, alignment.OldTextHash, alignment.NewTextHash, alignment.AlignerVersion, flat
        ), Options);
    }

    public static TextAlignment Read(Stream stream)
    {
        using var gzip = new GZipStream(stream, CompressionMode.Decompress, leaveOpen: true);
        var e = JsonSerializer.Deserialize<Envelope>(gzip, Options);
        // A JSON null envelope leaves e?.Version null, so it fails the version test. A length not
        // divisible by four cannot be split into blocks.
        if (e?.Version != FormatVersion || e.Blocks.Length % 4 != 0)
            throw new InvalidDataException(
                $"TextAlignment format version {e?.Version} is not {FormatVersion}, or its blocks are malformed.");

        var blocks = new AlignedBlock[e.Blocks.Length / 4];
        for (int i = 0; i < blocks.Length; i++)
            blocks[i] = new AlignedBlock(e.Blocks[4 * i], e.Blocks[4 * i + 1], e.Blocks[4 * i + 2], (BlockKind)e.Blocks[4 * i + 3]);

        return new TextAlignment(e.OldTextHash, e.NewTextHash, e.AlignerVersion, blocks);
    }

    private sealed record Envelope(int Version, string OldTextHash, string NewTextHash, string AlignerVersion, int[] Blocks);
}
