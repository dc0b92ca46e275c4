using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Per-field-tagged view of <see cref="CaseDetails"/>. Every field is <c>Required</c>: when a
/// value is not present, <see cref="Source"/> is <see cref="DetailsSource.Unknown"/> and
/// <c>Value</c> is conventionally empty — callers should treat an unknown source as "no reliable
/// value" rather than as a lookup failure.
/// </summary>
public sealed record CaseDetailsViewDto
{
    /// <summary>
    /// All four fields are required, so a payload that leaves one out fails deserialization. An
    /// unidentified field must still be sent as an object with source "unknown".
    /// </summary>
    [JsonPropertyName("caseTitle")]
    public required CaseTextFieldDto CaseTitle { get; init; }

    [JsonPropertyName("claimNumber")]
    public required CaseTextFieldDto ClaimNumber { get; init; }

    [JsonPropertyName("court")]
    public required CaseTextFieldDto Court { get; init; }

    /// <summary>
    /// One source tag covers the whole list, so a mix of provided and unidentified parties cannot
    /// be expressed here.
    /// </summary>
    [JsonPropertyName("parties")]
    public required CasePartiesFieldDto Parties { get; init; }
}

/// <summary>
/// <para>
/// Provenance tag on every field of <see cref="CaseDetailsViewDto"/>. Values: <c>"provided"</c>
/// (the caller gave the value on the wire) and <c>"unknown"</c> (Bind could not identify the value
/// with reasonable confidence, or determining ownership of a party would require legal
/// interpretation).
/// </para>
/// <para>
/// This discriminator currently has exactly two cases. It is intentionally exhaustive rather than
/// extensible: if a third case is ever needed, that change should be made deliberately in
/// <c>lornetec-bind</c>.
/// </para>
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<DetailsSource>))]
public enum DetailsSource
{
    /// <summary>The caller gave this value on the wire.</summary>
    [JsonStringEnumMemberName("provided")]
    Provided,

    /// <summary>
    /// Bind could not identify the value with reasonable confidence, or determining ownership of a
    /// party would require legal interpretation.
    /// </summary>
    [JsonStringEnumMemberName("unknown")]
    Unknown,
}
