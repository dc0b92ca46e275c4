using System.Diagnostics.CodeAnalysis;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Nodes;

using System.Collections.Generic;

#nullable enable
namespace Lornetec.Bind.Types
{
    /// <summary>
    /// The change policy.
    /// </summary>
    public sealed record ChangePolicy
    {
        /// <summary>
        /// How sequence identifiers are generated.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("numbering")]
        public required ChangePolicyNumbering Numbering { get; init; }
        /// <summary>
        /// Scope over which numbering is tracked.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("numberingScope")]
        public required ChangePolicyNumberingScope NumberingScope { get; init; }
        /// <summary>
        /// Start value for numbering.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("numberingStart")]
        public required ChangePolicyNumberingStart NumberingStart { get; init; }
        /// <summary>
        /// How continuation rows are treated.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("continuations")]
        public required ChangePolicyContinuations Continuations { get; init; }
        /// <summary>
        /// Policy for added rows.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("additions")]
        public required ChangePolicyAdditions Additions { get; init; }
        /// <summary>
        /// Policy for removed rows.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("removals")]
        public required ChangePolicyRemovals Removals { get; init; }
        /// <summary>
        /// How row content replacements are handled.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("replacement")]
        public required ChangePolicyReplacement Replacement { get; init; }
        /// <summary>
        /// Whether numbering restarts on a continuation.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("renumberOnContinuation")]
        public required bool RenumberOnContinuation { get; init; }
        /// <summary>
        /// Outputs the job should produce, in order.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("outputs")]
        public required IReadOnlyList<ChangePolicyOutput> Outputs { get; init; }
        /// <summary>
        /// Optional file name pattern; omitted when null.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("fileNamePattern")]
        [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string? FileNamePattern { get; init; }
        /// <summary>
        /// Optional zones on the page that must stay blank; omitted when null.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        [global::System.Text.Json.Serialization.JsonPropertyName("reservedZones")]
        public IReadOnlyList<ChangePolicyReservedZone>? ReservedZones { get; init; }
        /// <summary>
        /// Whether a note is required.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("noteRequired")]
        public required bool NoteRequired { get; init; }
        /// <summary>
        /// Optional section numbers setting; omitted when null.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        [global::System.Text.Json.Serialization.JsonPropertyName("sectionNumbers")]
        public ChangePolicySectionNumbers? SectionNumbers { get; init; }
        /// <summary>
        /// Optional section separator setting; omitted when null.
        /// </summary>
        [global::System.Text.Json.Serialization.JsonPropertyName("sectionSeparator")]
        [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public ChangePolicySectionSeparator? SectionSeparator { get; init; }
    }
}
#nullable restore
