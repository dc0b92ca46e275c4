using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>The decision recorded on an audited redaction.</summary>
public sealed record AuditRedactionDecidedDto
{
    [JsonPropertyName("by")]
    public required string By { get; init; }

    /// <summary>
    /// Kept as a string, so no format is enforced here.
    /// </summary>
    [JsonPropertyName("at")]
    public required string At { get; init; }
}
