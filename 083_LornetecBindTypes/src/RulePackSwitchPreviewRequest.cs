using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Input for the rule-pack-switch impact preview. <c>bundleId</c> identifies both the open
/// project document and the installed pack currently applied; <c>rulePackId</c> names the
/// admissible pack to preview switching to. An unknown target pack is a <c>RulePack.Unknown</c>
/// refusal carried on the result rather than an exception.
/// </summary>
public sealed record RulePackSwitchPreviewRequest
{
    /// <summary>Identifies the open project.</summary>
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    /// <summary>The admissible pack to switch to.</summary>
    [JsonPropertyName("rulePackId")]
    public required string RulePackId { get; init; }
}
