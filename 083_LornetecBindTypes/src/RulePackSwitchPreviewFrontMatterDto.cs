using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>Covered-word count before/after a rule-pack switch for a heading-labelled contract.</summary>
public sealed record RulePackSwitchPreviewFrontMatterDto
{
    /// <summary>Covered words under the current pack.</summary>
    [JsonPropertyName("before")]
    public required int Before { get; init; }

    /// <summary>Covered words under the target pack.</summary>
    [JsonPropertyName("after")]
    public required int After { get; init; }
}
