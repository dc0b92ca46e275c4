using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>One row of the version history for a registered document: the `sourceVersion`, its
/// `sha256`, whether it is the `adopted` result, and (when extracted) its `pageCount`.</summary>
public sealed record DocumentDetailVersionDto
{
    /// <summary>
    /// JsonPropertyName pins each wire name, so renaming a property leaves the JSON unchanged.
    /// Because these are required, System.Text.Json rejects a row missing any of them.
    /// </summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }

    [JsonPropertyName("sha256")]
    public required string Sha256 { get; init; }

    [JsonPropertyName("adopted")]
    public required bool Adopted { get; init; }

    /// <summary>The extracted page count, present only once the version's extraction has
    /// completed (otherwise the property is absent). Null means "not extracted here", which
    /// callers must check explicitly rather than assuming a 0 page count.</summary>
    [JsonPropertyName("pageCount")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? PageCount { get; init; }
}
