/*
 * Defines an immutable record of optional RulePack sections that System.Text.Json reads and writes
 * under fixed camel-case names, leaving out any section whose value is null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types
{
    /// <summary>
    /// This is the main deal - i.e. defining a RulePack. Everything else is sub-specification.
    /// </summary>
    public sealed record RulePackPatch
    {
        /// <summary>
        /// Specifications for Certificate numbering.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("changePolicy")]
        public RulePackPatchChangePolicy? ChangePolicy { get; init; }


        /// <summary>
        /// Only null is skipped, so an empty list is still written as "identifierSeries": [].
        /// </summary>
        [JsonPropertyName("identifierSeries")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public IReadOnlyList<IdentifierSeries>? IdentifierSeries { get; init; }

        /// <summary>
        /// Null omits "stamps"; an empty list is written out.
        /// </summary>
        [JsonPropertyName("stamps")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public IReadOnlyList<StampDefinition>? Stamps { get; init; }

        /// <summary>
        /// Null leaves "paper" out of the JSON entirely.
        /// </summary>
        [JsonPropertyName("paper")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public RulePackPatchPaper? Paper { get; init; }

        /// <summary>
        /// Attribute order has no effect; null still omits "templates".
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("templates")]
        public RulePackPatchTemplates? Templates { get; init; }
    }
}
