#nullable enable

#pragma warning disable

namespace Lornetec.Bind.Types
{
    using System.Diagnostics.CodeAnalysis;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Uses the same JSON names and types as MatterTermDto, so either record can read the other's
    /// JSON. Reading JSON that lacks a required property throws.
    /// </summary>
    public sealed record MatterTerm
    {
        /// <summary>The term's text as displayed and redacted in Proof.</summary>
        [JsonPropertyName("text")]
        public required string Text { get; init; }

        /// <summary>How the term entered the matter.</summary>
        [JsonPropertyName("origin")]
        public required OperationPayloadsAddMatterTermsOrigin Origin { get; init; }

        /// <summary>
        /// When null, "use" is left out of the written JSON rather than written as null.
        /// </summary>
        [JsonPropertyName("use")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public MatterTermUse? Use { get; init; }

        /// <summary>The session principal that added the term — a user or an API key.</summary>
        [JsonPropertyName("addedBy")]
        public required string AddedBy { get; init; }

        /// <summary>
        /// Kept as the raw string, and no time format is checked here.
        /// </summary>
        [JsonPropertyName("addedAt")]
        public required string AddedAt { get; init; }

        /// <summary>
        /// The term's redaction group — the Proof redaction set the bind API projects the term
        /// into. Cross-category matching follows it throughout the term's lifetime, across
        /// retexts: an enabled match against a sibling term is redacted as that sibling, so
        /// changing this value re-matches the matter, unions the two redaction sets, and changes
        /// how the redacted text reads. Generated when the term is created; a create-time input,
        /// not a patchable.
        /// </summary>
        [JsonPropertyName("redactionSetId")]
        public required string RedactionSetId { get; init; }
    }
}
