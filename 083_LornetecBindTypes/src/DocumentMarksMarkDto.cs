namespace Lornetec.Bind.Types;

using System.Collections.Generic;
using System.Text.Json.Serialization;

/// <summary>
/// One mark returned by a bundle's per-document marks list and carried on the live document's
/// marks snapshot. "Carried" is not stored — a mark is carried exactly when
/// <see cref="AppliedInBundleIds"/> holds more than one id; the optional <see cref="Carried"/>
/// block is a provenance hint, not a flag.
/// </summary>
public sealed record class DocumentMarksMarkDto
{
    /// <summary>The apply operation that produced this mark (the idempotency key for commit replay).</summary>
    [JsonPropertyName("operationId")]
    public required string OperationId { get; init; }

    /// <summary>The stable logical mark id (not the per-document projection id).</summary>
    [JsonPropertyName("markId")]
    public required string MarkId { get; init; }
    
    /// <summary>
    /// The page the mark sits on. It is required, so System.Text.Json rejects a payload without it
    /// instead of defaulting it to 0.
    /// </summary>
    [JsonPropertyName("page")]
    public required int Page { get; init; }
    
    /// <summary>
    /// Required, with no ignore condition, so it is always written, unlike the optional reason
    /// fields.
    /// </summary>
    [JsonPropertyName("state")]
    public required PageMarkState State { get; init; }
    
    /// <summary>Who applied the mark — <c>user</c> or <c>system</c> (a mark authored by Privacy Assist).</summary>
    [JsonPropertyName("origin")]
    public required Origin Origin { get; init; }

    /// <summary>Criterion label shown with the mark's reason.</summary>
    [JsonPropertyName("criterionLabel")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? CriterionLabel { get; init; }
    
    /// <summary>The reason's short identifier (e.g. <c>BIO:Z0002</c>) — the stable key.</summary>
    [JsonPropertyName("reasonCode")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ReasonCode { get; init; }

    /// <summary>The human-readable reason name (e.g. <c>Soziale Sicherung</c>).</summary>
    [JsonPropertyName("reasonName")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ReasonName { get; init; }
    
    /// <summary>The redaction set that governs this mark's reason (<c>PROTECTED_MARK</c> when absent from the ruleset).</summary>
    [JsonPropertyName("redactionSetId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? RedactionSetId { get; init; }

    /// <summary>
    /// Always written, even when RedactionSetId is null and dropped from the JSON, so a client
    /// always has a set name to show.
    /// </summary>
    [JsonPropertyName("redactionSetName")]
    public required string RedactionSetName { get; init; }

    /// <summary>Every bundle the mark is applied into — more than one means the mark is carried.</summary>
    [JsonPropertyName("appliedInBundleIds")]
    public required IReadOnlyList<string> AppliedInBundleIds { get; init; }

    /// <summary>Provenance for a carried mark (originating bundle, set, reviewer, apply time); omitted for direct marks.</summary>
    [JsonPropertyName("carried")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public MarkCarry? Carried { get; init; }
};
