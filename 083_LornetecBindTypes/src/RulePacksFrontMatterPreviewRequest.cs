using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>Build the cover template from an in-memory pack snapshot.</summary>
public sealed record RulePacksFrontMatterPreviewRequest
{
    /// <summary>Pack snapshot to template against.</summary>
    [JsonPropertyName("rulePack")]
    public required RulePack RulePack { get; init; }

    /// <summary>Optional placeholder overrides.</summary>
    [JsonPropertyName("placeholders")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public CoverPlaceholders? Placeholders { get; init; }
}
