using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using Lornetec.Bind.Types.Collections;
using Lornetec.Bind.Types.Json;

namespace Lornetec.Bind.Types;

/// <summary>
/// Every property is required, so System.Text.Json rejects JSON that lacks id, name or treatAs.
/// </summary>
public sealed record CustomAudience
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("treatAs")]
    public required string TreatAs { get; init; }
}
