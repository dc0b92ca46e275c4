#nullable enable
using Lornetec.Bind.Types;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Full record written to <c>20-bind/AUDIT.json</c> by <c>lornetec bind run</c> and mirrored to <c>dist/AUDIT.json</c>.
/// This is an output and is not part of the input <c>lornetec.bind/1</c> manifest schema — it is emitted by the <c>bind run</c> CLI action.
/// </summary>
public sealed class OutputAuditDto : IEquatable<OutputAuditDto>
{
    /// <summary>
    /// Always typeof(OutputAuditDto). The class is sealed, so this check in Equals only mirrors
    /// record semantics and never separates two instances.
    /// </summary>
    private Type EqualityContract
        => typeof(OutputAuditDto);

    /// <summary>
    /// Which surface (customer or internal) this build targeted.
    /// </summary>
    [JsonPropertyName("target")]
    public required AuditTargetDto Target { get; init; }

    /// <summary>
    /// File stem used for outputs (e.g. <c>&lt;bundleName&gt;.pdf</c>).
    /// </summary>
    [JsonPropertyName("bundleName")]
    public required string BundleName { get; init; }

    /// <summary>
    /// Present only for final builds through the guarded CLI action.
    /// </summary>
    [JsonPropertyName("final")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public OutputAuditFinalDto? Final { get; init; }

    /// <summary>
    /// The input <c>lornetec.bind/1</c> manifest this bundle was built from.
    /// </summary>
    [JsonPropertyName("manifest")]
    public required ManifestDto Manifest { get; init; }

    /// <summary>
    /// Source document entries and leaf provenance copied from the manifest <c>sources[]</c> list.
    /// </summary>
    [JsonPropertyName("sources")]
    public required IReadOnlyList<AuditSourceDto> Sources { get; init; }

    /// <summary>
    /// Redaction entries copied verbatim from the manifest <c>redactions[]</c> list.
    /// </summary>
    [JsonPropertyName("redactions")]
    public required IReadOnlyList<AuditRedactionDto> Redactions { get; init; }

    /// <summary>
    /// Summary of the redaction spike-verification gate: whether all pages passed, whether forced through, and which pages were forced.
    /// </summary>
    [JsonPropertyName("verification")]
    public required VerificationDto Verification { get; init; }

    /// <summary>
    /// Resolved invisible-text-layer settings for the build, as <c>{enable, engine, psm}</c>.
    /// </summary>
    [JsonPropertyName("textLayer")]
    public required TextLayerDto TextLayer { get; init; }

    /// <summary>
    /// Per-section begin offset table, emitted only when section numbering is enabled on the target surface.
    /// </summary>
    [JsonPropertyName("numbering")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<NumberingRowDto>? Numbering { get; init; }

    /// <summary>
    /// Final effective recipient list, emitted only when the manifest declares an <c>audience</c> block.
    /// </summary>
    [JsonPropertyName("recipients")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? Recipients { get; init; }

    /// <summary>
    /// Warning issues present in the last verification report that were explicitly acknowledged via <c>--ack-warnings</c>; omitted when absent.
    /// </summary>
    [JsonPropertyName("acknowledgedWarnings")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<ValidationIssueDto>? AcknowledgedWarnings { get; init; }

    /// <summary>
    /// One row per artifact (deposition plus each PDF) with <c>{artifact, filename, sha256, byteSize}</c>; <c>filename</c> is omitted when it equals the deposition stem.
    /// </summary>
    [JsonPropertyName("identifiers")]
    public required IReadOnlyList<IdentifierRowDto> Identifiers { get; init; }

    /// <summary>
    /// One row per exported file with <c>{file, path, format, size, sha256, durationMs, rasterizer?}</c>.
    /// </summary>
    [JsonPropertyName("exports")]
    public required IReadOnlyList<AuditExportDto> Exports { get; init; }

    /// <summary>
    /// The last 20 <c>{at, user, note}</c> entries read from <c>meta/history.json</c>; empty when <c>history.json</c> is missing.
    /// </summary>
    [JsonPropertyName("history")]
    public required IReadOnlyList<AuditHistoryDto> History { get; init; }

    /// <summary>
    /// Output shape is "OutputAuditDto { Target = ..., History = ... }". PrintMembers always
    /// returns true, so the trailing space is always written.
    /// </summary>
    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append(nameof(OutputAuditDto));
        sb.Append(" { ");
        if (PrintMembers(sb))
        {
            sb.Append(' ');
        }

        sb.Append('}');
        return sb.ToString();
    }

    /// <summary>
    /// Each member is appended through its own ToString. For List&lt;T&gt; or array members such as
    /// Sources, that prints the type name, not the items. Null members print as empty text after
    /// "=".
    /// </summary>
    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException when printed objects nest very deeply,
        // instead of overflowing the stack.
        RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append("Target = ");
        builder.Append(this.Target);
        builder.Append(", BundleName = ");
        builder.Append(this.BundleName);
        builder.Append(", Final = ");
        builder.Append(this.Final);
        builder.Append(", Manifest = ");
        builder.Append(this.Manifest);
        builder.Append(", Sources = ");
        builder.Append(this.Sources);
        builder.Append(", Redactions = ");
        builder.Append(this.Redactions);
        builder.Append(", Verification = ");
        builder.Append(this.Verification);
        builder.Append(", TextLayer = ");
        builder.Append(this.TextLayer);
        builder.Append(", Numbering = ");
        builder.Append(this.Numbering);
        builder.Append(", Recipients = ");
        builder.Append(this.Recipients);
        builder.Append(", AcknowledgedWarnings = ");
        builder.Append(this.AcknowledgedWarnings);
        builder.Append(", Identifiers = ");
        builder.Append(this.Identifiers);
        builder.Append(", Exports = ");
        builder.Append(this.Exports);
        builder.Append(", History = ");
        builder.Append(this.History);
        return true;
    }

    public static bool operator !=(OutputAuditDto? left, OutputAuditDto? right)
        => !(left == right);

    /// <summary>
    /// Two nulls compare equal. A null against a non-null instance is unequal, and Equals is not
    /// called.
    /// </summary>
    public static bool operator ==(OutputAuditDto? left, OutputAuditDto? right)
        => ReferenceEquals(left, right) || (left?.Equals(right) ?? false);

    /// <summary>
    /// Must combine the same members as Equals. Each step multiplies the running hash by
    /// -1521134295 and adds the next member's hash. Overflow wraps in the default unchecked
    /// context. Null members contribute 0.
    /// </summary>
    public override int GetHashCode()
        => (((((((((((((EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + EqualityComparer<AuditTargetDto>.Default.GetHashCode(this.Target)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.BundleName)) * -1521134295 + EqualityComparer<OutputAuditFinalDto?>.Default.GetHashCode(this.Final)) * -1521134295 + EqualityComparer<ManifestDto>.Default.GetHashCode(this.Manifest)) * -1521134295 + EqualityComparer<IReadOnlyList<AuditSourceDto>>.Default.GetHashCode(this.Sources)) * -1521134295 + EqualityComparer<IReadOnlyList<AuditRedactionDto>>.Default.GetHashCode(this.Redactions)) * -1521134295 + EqualityComparer<VerificationDto>.Default.GetHashCode(this.Verification)) * -1521134295 + EqualityComparer<TextLayerDto>.Default.GetHashCode(this.TextLayer)) * -1521134295 + EqualityComparer<IReadOnlyList<NumberingRowDto>?>.Default.GetHashCode(this.Numbering)) * -1521134295 + EqualityComparer<IReadOnlyList<string>?>.Default.GetHashCode(this.Recipients)) * -1521134295 + EqualityComparer<IReadOnlyList<ValidationIssueDto>?>.Default.GetHashCode(this.AcknowledgedWarnings)) * -1521134295 + EqualityComparer<IReadOnlyList<IdentifierRowDto>>.Default.GetHashCode(this.Identifiers)) * -1521134295 + EqualityComparer<IReadOnlyList<AuditExportDto>>.Default.GetHashCode(this.Exports)) * -1521134295 + EqualityComparer<IReadOnlyList<AuditHistoryDto>>.Default.GetHashCode(this.History);

    public override bool Equals(object? obj)
        => this.Equals(obj as OutputAuditDto);

    /// <summary>
    /// List members are compared with the list type's own Equals. For arrays and List&lt;T&gt; that
    /// is reference identity, so two audits holding equal contents in separate lists compare
    /// unequal. Strings compare ordinally.
    /// </summary>
    public bool Equals(OutputAuditDto? other)
        => ReferenceEquals(this, other) || (
            !(other is null)
            && this.EqualityContract == other.EqualityContract
            && EqualityComparer<AuditTargetDto>.Default.Equals(this.Target, other.Target)
            && EqualityComparer<string>.Default.Equals(this.BundleName, other.BundleName)
            && EqualityComparer<OutputAuditFinalDto?>.Default.Equals(this.Final, other.Final)
            && EqualityComparer<ManifestDto>.Default.Equals(this.Manifest, other.Manifest)
            && EqualityComparer<IReadOnlyList<AuditSourceDto>>.Default.Equals(this.Sources, other.Sources)
            && EqualityComparer<IReadOnlyList<AuditRedactionDto>>.Default.Equals(this.Redactions, other.Redactions)
            && EqualityComparer<VerificationDto>.Default.Equals(this.Verification, other.Verification)
            && EqualityComparer<TextLayerDto>.Default.Equals(this.TextLayer, other.TextLayer)
            && EqualityComparer<IReadOnlyList<NumberingRowDto>?>.Default.Equals(this.Numbering, other.Numbering)
            && EqualityComparer<IReadOnlyList<string>?>.Default.Equals(this.Recipients, other.Recipients)
            && EqualityComparer<IReadOnlyList<ValidationIssueDto>?>.Default.Equals(this.AcknowledgedWarnings, other.AcknowledgedWarnings)
            && EqualityComparer<IReadOnlyList<IdentifierRowDto>>.Default.Equals(this.Identifiers, other.Identifiers)
            && EqualityComparer<IReadOnlyList<AuditExportDto>>.Default.Equals(this.Exports, other.Exports)
            && EqualityComparer<IReadOnlyList<AuditHistoryDto>>.Default.Equals(this.History, other.History)
        );

    /// <summary>
    /// Shallow copy: the clone shares the lists and nested objects of the original.
    /// </summary>
    public OutputAuditDto Clone()
        => new OutputAuditDto(this);

    /// <summary>
    /// SetsRequiredMembers skips the compiler's required-member check. Every required property
    /// added to the class must also be assigned here, or it stays unset in the clone.
    /// </summary>
    [SetsRequiredMembers]
    private OutputAuditDto(OutputAuditDto original)
    {
        this.Target = original.Target;
        this.BundleName = original.BundleName;
        this.Final = original.Final;
        this.Manifest = original.Manifest;
        this.Sources = original.Sources;
        this.Redactions = original.Redactions;
        this.Verification = original.Verification;
        this.TextLayer = original.TextLayer;
        this.Numbering = original.Numbering;
        this.Recipients = original.Recipients;
        this.AcknowledgedWarnings = original.AcknowledgedWarnings;
        this.Identifiers = original.Identifiers;
        this.Exports = original.Exports;
        this.History = original.History;
    }

    /// <summary>
    /// Used by System.Text.Json and by object initializers. Because of the required modifiers,
    /// deserialization fails when a required property is missing from the JSON. Initializers must
    /// likewise set every required property.
    /// </summary>
    public OutputAuditDto()
    {
    }
}
