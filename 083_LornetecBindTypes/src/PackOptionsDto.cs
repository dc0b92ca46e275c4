using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Options passed to the editor download endpoint.
/// </summary>
public sealed record PackOptionsDto
{
    /// <summary>Purpose of the pack.</summary>
    [JsonPropertyName("purpose")]
    public required PackOptionsPurpose Purpose { get; init; }

    /// <summary>Lornetec <c>api-audience</c> identifier.</summary>
    [JsonPropertyName("audienceId")]
    public required string AudienceId { get; init; }

    /// <summary>Where the system should put the output.</summary>
    [JsonPropertyName("destination")]
    public required PackOptionsDestinationDto Destination { get; init; }
}
