/*
 * Holds optional text values for a cover's case and bundle details, each written to JSON only when
 * set.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record CoverPlaceholders {
    /// <summary>
    /// Every property here uses WhenWritingNull, so an unset placeholder produces no key rather
    /// than a null value, and an instance with nothing set serializes to {}.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("court")]
    public string? Court { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("caseNumber")]
    public string? CaseNumber { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("caseTitle")]
    public string? CaseTitle { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("parties")]
    public string? Parties { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("hearing")]
    public string? Hearing { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("bundleTitle")]
    public string? BundleTitle { get; init; }

    /// <summary>
    /// JsonPropertyName fixes each key in camelCase, so a serializer naming policy does not rename
    /// these properties.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("preparedBy")]
    public string? PreparedBy { get; init; }
}
