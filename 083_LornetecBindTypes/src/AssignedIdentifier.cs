using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>One assigned family identifier or history entry.</summary>
/// <remarks>
/// The same shape is used for current assignments and historical entries; <see cref="Status"/>
/// distinguishes them. <see cref="VersionSuffix"/> is only ever non-null on a family DISPLAY value —
/// the pre-send snapshot's identifiers are always plain base values.
/// </remarks>
public sealed record AssignedIdentifier
{
    /// <summary>The assignment record's own id; what <c>supersedeAssigned</c> targets.</summary>
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    /// <summary>Owning series.</summary>
    [JsonPropertyName("seriesId")]
    public required string SeriesId { get; init; }

    /// <summary>The family display value, e.g. "BND-0001" (base even under "BND-0001.3").</summary>
    [JsonPropertyName("value")]
    public required string Value { get; init; }

    /// <summary>The author-editable part when the pattern is "BND-{sub}" (or empty for the bare seed); null otherwise.</summary>
    [JsonPropertyName("sub")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Sub { get; init; }

    /// <summary>Source document id at assignment (a MODEL id, not a user file id).</summary>
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    /// <summary>Source ViewModel version at assignment.</summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }

    /// <summary>Downstream bundle id recorded at assignment (<c>"active"</c>).</summary>
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    /// <summary>Where in the shared final-number authority this landed (server telemetry).</summary>
    [JsonPropertyName("finalNumber")]
    public required int FinalNumber { get; init; }

    /// <summary>Assigned / returned / superseded / cancelled — source authority, NEVER inferred from file presence.</summary>
    [JsonPropertyName("status")]
    public required IdentifierStatus Status { get; init; }

    /// <summary>Freeform note (e.g. "Re-sent to client with the May revision"); null when none.</summary>
    [JsonPropertyName("statusNote")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? StatusNote { get; init; }

    /// <summary>SERVER-COMPOSED display suffix — ONLY ever meaningful on a family display value; null pre-send.</summary>
    [JsonPropertyName("versionSuffix")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? VersionSuffix { get; init; }
}
