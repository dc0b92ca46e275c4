namespace Lornetec.Bind.Text;

using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>Versioned JSON wire format for a deck's PII scan, so bind can re-mask without
/// re-rendering (the scan is invariant under masker-side-options changes).</summary>
public static class PiiScanJson
{
    /// <summary>Internal wire format, unrelated to deck release tags: the first run after a
    /// release does not rescan unchanged source files, so its caches still need masking.
    /// Bumping this makes those scans unreadable, which forces a deliberate rescan.</summary>
    public const int FormatVersion = 1;

    /// <summary>
    /// The windowing epoch, distinct from <see cref="FormatVersion"/> because it describes what
    /// scan text contains rather than its shape. Content identity already invalidates caches when
    /// the text changes, but the window size alone fixes the finding boundaries, so a textual
    /// change of exactly one window is possible and FormatVersion could not tell them apart.
    /// Bump this whenever windowing, or what counts as page text, changes what a deck contains.
    /// </summary>
    public const string WindowingVersion = "w254-o32-v3";

    /// <summary>
    /// Web defaults write camelCase property names. The enum converter writes PiiLabel members by
    /// name, so renaming a member changes the wire format.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter<PiiLabel>() },
    };

    public static void Write(PiiScanResult scan, Stream stream) =>
        JsonSerializer.Serialize(stream, new Envelope(FormatVersion, scan), Options);

    public static PiiScanResult Read(Stream stream)
    {
        Envelope? envelope = JsonSerializer.Deserialize<Envelope>(stream, Options);
        // A JSON null envelope, or a missing version (read as 0), also fails this check, so only
        // current-format scans load.
        if (envelope?.Version != FormatVersion)
        {
            throw new InvalidDataException(
                $"PiiScan format version {envelope?.Version} is not {FormatVersion}.");
        }

        // A matching version can still arrive without a scan body.
        return envelope.Scan ?? throw new InvalidDataException("PiiScan is missing.");
    }

    private sealed record Envelope(int Version, PiiScanResult Scan);
}
