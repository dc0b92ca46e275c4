using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Labelled diff between two rule packs against a fixed contract source (a single project's
/// document).
/// </summary>
public sealed record RulePackSwitchPreviewDto
{
    /// <summary>Pack the document is currently on.</summary>
    [JsonPropertyName("from")]
    public required RulePackRefDto From { get; init; }

    /// <summary>Pack being switched to.</summary>
    [JsonPropertyName("to")]
    public required RulePackRefDto To { get; init; }

    /// <summary>Frozen-label resolution table (added/removed/re-resolved/no-mapping).</summary>
    [JsonPropertyName("labels")]
    public required IReadOnlyList<LabelChangeDto> Labels { get; init; }

    /// <summary>Before/after covered word counts for a heading-labelled contract.</summary>
    [JsonPropertyName("frontMatter")]
    public required RulePackSwitchPreviewFrontMatterDto FrontMatter { get; init; }

    /// <summary>New staff actions introduced by the target pack.</summary>
    [JsonPropertyName("changes")]
    public required IReadOnlyList<ChangeItemDto> Changes { get; init; }

    /// <summary>Staff actions that applied under the current pack but not the target.</summary>
    [JsonPropertyName("dropped")]
    public required IReadOnlyList<ChangeItemDto> Dropped { get; init; }

    /// <summary>Target pack's sections.</summary>
    [JsonPropertyName("sections")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RulePackSwitchSectionsDto? Sections { get; init; }

    /// <summary>If set, the switch could not be previewed; other fields are empty/null.</summary>
    [JsonPropertyName("refused")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RefusalDto? Refused { get; init; }
}
