using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Plain textual case field tagged with its <see cref="DetailsSource"/>. When the value is not
/// identified, <see cref="Source"/> is <see cref="DetailsSource.Unknown"/> and
/// <see cref="Value"/> is an empty string (not JSON <c>null</c>).
/// </summary>
public sealed record CaseTextFieldDto
{
    [JsonPropertyName("value")]
    public required string Value { get; init; }

    /// <summary>
    /// Decides whether Value is usable; nothing here stops a provided value from being empty.
    /// </summary>
    [JsonPropertyName("source")]
    public required DetailsSource Source { get; init; }
}
