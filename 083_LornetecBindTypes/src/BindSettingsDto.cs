using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Typed binder for a complete bind-settings snapshot — the per-bundle
/// pointer set the inspector hands to Settings, BJ, and JS so they render
/// without re-reading the source bundle. Round-trips every field of the
/// inspector's <c>bindSettings()</c> shape on the wire.
/// </summary>
/// <remarks>
/// Distinct from the per-collection <c>AdminCollectionSettingsDto*</c>
/// types: those address settings collections one at a time on the REST
/// surface. This record is the single envelope the inspector emits.
/// </remarks>
public sealed record BindSettingsDto
{
    /// <summary>
    /// Effective values for the finalise-time defaults: <c>defaultPipeline</c>
    /// and <c>defaultBingo</c>. These are the file-side defaults for finalise;
    /// BJ's per-run <c>setupPipeline</c> is the decisive single-bundle
    /// value when a run is open.
    /// </summary>
    [JsonPropertyName("values")]
    public required BindSettingsValues Values { get; init; }

    /// <summary>
    /// Fields whose <c>_bind*Source</c> marker is non-null — the source
    /// bundle declared the value via <c>USER_SET</c> (or a BJ run-setup
    /// override), and downstream tools (BJ, Inspector UI) leave it alone.
    /// </summary>
    [JsonPropertyName("locked")]
    public required IReadOnlyList<BindSettingKey> Locked { get; init; }

    /// <summary>
    /// Collections whose policy is invalid for this bundle. Mirrors the
    /// inspector's <c>invalidPolicies</c> — surfaced verbatim so the same
    /// dedup map powers Settings explainers AND BJ's start-time re-verify.
    /// </summary>
    [JsonPropertyName("invalidPolicies")]
    public required IReadOnlyList<AdminCollectionPolicy> InvalidPolicies { get; init; }

    /// <summary>
    /// Collections whose policy succeeded but dropped individually invalid
    /// entries. Same source contract as <see cref="InvalidPolicies"/>;
    /// surfaced separately so Settings can collapse a single partial entry
    /// without re-walking the dedup map.
    /// </summary>
    [JsonPropertyName("partialPolicies")]
    public required IReadOnlyList<AdminCollectionPolicy> PartialPolicies { get; init; }

    /// <summary>
    /// RulePack bodies parsed from the rule-pack settings
    /// collections. Sourced from <c>SourceContext.RulePacks</c>.
    /// </summary>
    [JsonPropertyName("rulePacks")]
    public required IReadOnlyList<RulePack> RulePacks { get; init; }

    /// <summary>
    /// Bingo patterns parsed from <c>settingsPatterns</c>. Empty when the
    /// source bundle has no custom patterns.
    /// </summary>
    [JsonPropertyName("patterns")]
    public required IReadOnlyList<PatternDto> Patterns { get; init; }

    /// <summary>
    /// Bingo numbering styles parsed from <c>settingsNumberingStyles</c>.
    /// Empty when the source bundle has no custom styles.
    /// </summary>
    [JsonPropertyName("numberingStyles")]
    public required IReadOnlyList<NumberingStyleDto> NumberingStyles { get; init; }

    /// <summary>
    /// Named audience lists parsed from <c>settingsAudienceLists</c>.
    /// </summary>
    [JsonPropertyName("audienceLists")]
    public required IReadOnlyList<AudienceList> AudienceLists { get; init; }

    /// <summary>
    /// Duplicate audience-list names. Projection loading skips these names so
    /// callers can present a warning without exposing an invalid public list.
    /// </summary>
    [JsonPropertyName("skippedAudienceLists")]
    public required IReadOnlyList<BindSettingsSkippedAudienceListDto> SkippedAudienceLists { get; init; }

    /// <summary>
    /// <c>true</c> when the user can change a setting and the controller will
    /// persist the change.
    /// </summary>
    [JsonPropertyName("editable")]
    public required bool Editable { get; init; }

    /// <summary>
    /// Optional authoring warning shown above an unlocked settings editor.
    /// </summary>
    [JsonPropertyName("warning")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Warning { get; init; }

    /// <summary>
    /// Per-item validation errors across <c>settingsRulePacks*</c>,
    /// <c>settingsPatterns</c>, and <c>settingsNumberingStyles</c>.
    /// </summary>
    [JsonPropertyName("errorItems")]
    public required IReadOnlyList<BindSettingsErrorItemDto> ErrorItems { get; init; }
}
