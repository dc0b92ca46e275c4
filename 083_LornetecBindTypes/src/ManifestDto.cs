using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Wire-safe bind manifest. The paginated document output slots
/// live in <see cref="Outputs"/> as a list.
/// </summary>
public sealed record ManifestDto
{
    /// <summary>Operation-log summary.</summary>
    [JsonPropertyName("operations")]
    public required ManifestOperationsDto Operations { get; init; }

    /// <summary>Finalised rule pack the bind ran under.</summary>
    [JsonPropertyName("rulePack")]
    public required FinalisedRulePack RulePack { get; init; }

    /// <summary>Per-category template hash, keyed by category name.</summary>
    [JsonPropertyName("templates")]
    public required IReadOnlyDictionary<string, string> Templates { get; init; }

    /// <summary>Redaction set references in play for the bind.</summary>
    [JsonPropertyName("redactionSets")]
    public required ManifestRedactionSetsDto RedactionSets { get; init; }

    /// <summary>Audience the bind targeted (id and name).</summary>
    [JsonPropertyName("audience")]
    public required ManifestAudienceDto Audience { get; init; }

    /// <summary>Identifier of the chosen audience list entry.</summary>
    [JsonPropertyName("audienceList")]
    public required string AudienceList { get; init; }

    /// <summary>Subsystem versions this bind ran with.</summary>
    [JsonPropertyName("components")]
    public required IReadOnlyList<ManifestComponentDto> Components { get; init; }

    /// <summary>Paginated document output slots.</summary>
    [JsonPropertyName("outputs")]
    public required IReadOnlyList<ManifestOutputDto> Outputs { get; init; }
}
