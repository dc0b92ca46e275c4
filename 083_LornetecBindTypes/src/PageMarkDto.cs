using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// One Mind-owned page mark projected by the bind, de-facultized to PDF units. Marks
/// travels in wire DTOs but remains Mind state: it is never stored in the bind
/// and the highlight lifecycle writes none of this. Tools-namespace
/// <c>PdfHighlightStateV1</c> is adapted to this by
/// <see cref="ToolPdfStateAdapter"/>; the adapter is toward the tool only and
/// must not be wired toward Mind acceptance.
/// </summary>
public sealed record PageMarkDto
{
    /// <summary>World operation identity; stable across replay and resume.</summary>
    [JsonPropertyName("operationId")]
    public required string OperationId { get; init; }

    /// <summary>Document-scoped mark identity; unique with <c>operationId</c> in the page projection.</summary>
    [JsonPropertyName("markId")]
    public required string MarkId { get; init; }

    /// <summary>Mark kind.</summary>
    [JsonPropertyName("kind")]
    public required MarkKind Kind { get; init; }

    /// <summary>Explicit target anchor; never inferred from the viewport.</summary>
    [JsonPropertyName("anchor")]
    public required MarkAnchor Anchor { get; init; }

    /// <summary>Page rects in PDF page units.</summary>
    [JsonPropertyName("rects")]
    public required IReadOnlyList<PdfRect> Rects { get; init; }

    /// <summary>Tri-state Mind-owned state.</summary>
    [JsonPropertyName("state")]
    public required PageMarkState State { get; init; }

    /// <summary>Set identity, <c>redaction</c> marks only; absent elsewhere.</summary>
    [JsonPropertyName("redactionSetId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? RedactionSetId { get; init; }

    /// <summary>Stable reason identifier, never free text; <c>redaction</c> only, absent elsewhere.</summary>
    [JsonPropertyName("reasonCode")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ReasonCode { get; init; }

    /// <summary>
    /// Carry outcome for a mark surviving a replayed operation; absent on a fresh
    /// proposal.
    /// </summary>
    [JsonPropertyName("carried")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public MarkCarry? Carried { get; init; }

    /// <summary>Bundle-specific redaction convenience; absent unless in-bundle.</summary>
    [JsonPropertyName("appliedInBundle")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? AppliedInBundle { get; init; }

    /// <summary>Object/region identity carried by one image, ellipse, or arrow proposal.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("object")]
    public MarkObject? Object { get; init; }

    /// <summary>Origin-native image ref when <c>kind</c> is <c>image</c>; absent for text and region marks.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("imageRef")]
    public string? ImageRef { get; init; }

    /// <summary>
    /// Groups image/region proposals from one user action for Mind lifecycle
    /// branching without changing the native mark discriminator.
    /// </summary>
    [JsonPropertyName("decisionGroup")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? DecisionGroup { get; init; }
}
