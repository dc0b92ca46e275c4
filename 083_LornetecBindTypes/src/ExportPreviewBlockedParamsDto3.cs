/*
 * Holds the parameters of a blocked export preview: a required audience, count and document total,
 * plus an optional recipient.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record ExportPreviewBlockedParamsDto3
{
    [JsonPropertyName("audience")]
    public required string Audience { get; init; }

    [JsonPropertyName("count")]
    public required int Count { get; init; }

    [JsonPropertyName("documents")]
    public required int Documents { get; init; }

    [JsonPropertyName("recipient")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Recipient { get; init; }
}
