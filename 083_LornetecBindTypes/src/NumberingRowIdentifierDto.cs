using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// One contributing identifier of a numbering row: a stateful running counter the engine
/// incremented or reset, or a single-use rule that contributed this one time.
/// </summary>
public sealed record NumberingRowIdentifierDto
{
    /// <summary>
    /// The engine's <c>seriesId</c>, unique within one document — the natural key the TOC
    /// matcher groups adjacent fragments by. Chosen as the primary identifier over the
    /// ephemeral per-run handle.
    /// </summary>
    [JsonPropertyName("seriesId")]
    public required string SeriesId { get; init; }

    /// <summary>
    /// The identifier's <c>displayString</c> exactly as rendered in the label (e.g.
    /// <c>"B"</c>, <c>"69"</c>, <c>"3"</c>, <c>"p"</c>).
    /// </summary>
    [JsonPropertyName("label")]
    public required string Label { get; init; }
}
