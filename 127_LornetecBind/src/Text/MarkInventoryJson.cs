using System.IO.Compression;
using System.Text.Json;

namespace Lornetec.Bind.Text;

/// <summary>
/// The <c>MarkInventory</c> sidecar codec: whole-object GZip+JSON, relying on
/// <see cref="VerifyJson.Options"/> — the codebase-wide enum-as-string idiom
/// (<see cref="ZoneKind"/> included), not a hand-rolled string converter.
/// </summary>
public static class MarkInventoryJson
{
    public const int FormatVersion = 2;

    public static void Write(MarkInventory inventory, Stream stream)
    {
        using var gzip = new GZipStream(stream, CompressionLevel.Optimal, leaveOpen: true);
        // The wire shape follows VerifyJson.Options, so a change there, such as to enum naming,
        // changes this file's format too.
        JsonSerializer.Serialize(gzip, new Envelope(FormatVersion, inventory), VerifyJson.Options);
    }

    public static MarkInventory Read(Stream stream)
    {
        using var gzip = new GZipStream(stream, CompressionMode.Decompress, leaveOpen: true);
        var e = JsonSerializer.Deserialize<Envelope>(gzip, VerifyJson.Options);
        // A JSON null envelope fails the version test. Only a matching version with no inventory
        // is reported as missing.
        return e?.Version == FormatVersion
            ? e.Inventory ?? throw new InvalidDataException("MarkInventory is missing.")
            : throw new InvalidDataException($"MarkInventory format version {e?.Version} is not {FormatVersion}.");
    }

    private sealed record Envelope(int Version, MarkInventory Inventory);
}
