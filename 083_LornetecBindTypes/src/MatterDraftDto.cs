using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// A matter draft: its identity, its last change and its revision flags. <see cref="LastClosed"/> is
/// left out of the JSON when it is null.
/// </summary>
public sealed record MatterDraftDto
{
    /// <summary>
    /// Required, so JSON that lacks this property fails to deserialize.
    /// </summary>
    [JsonPropertyName("draftId")]
    public required string DraftId { get; init; }

    /// <summary>
    /// Like LastClosed, this is left out of the JSON when null.
    /// </summary>
    [JsonPropertyName("name"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Name { get; init; }

    [JsonPropertyName("reference"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Reference { get; init; }

    /// <summary>
    /// Kept as text, so it is not parsed or checked as a date here.
    /// </summary>
    [JsonPropertyName("lastChangedAt")]
    public required string LastChangedAt { get; init; }

    /// <summary>
    /// Required, so JSON without this flag fails to deserialize. A false value is still written,
    /// never left out.
    /// </summary>
    [JsonPropertyName("stale")]
    public required bool Stale { get; init; }

    [JsonPropertyName("recovered")]
    public required bool Recovered { get; init; }

    [JsonPropertyName("lastClosed"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public MatterSummaryDto? LastClosed { get; init; }
}
