/*
 * Immutable record holding a custom audience's id, name and treatAs strings, all required at
 * construction and serialized under camelCase JSON names.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record CustomAudience
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("treatAs")]
    public required string TreatAs { get; init; }
}
