using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types
{
    /// <summary>
    /// All the specifications for Certificate numbering.
    /// </summary>
    public sealed record RulePackPatchChangePolicy
    {
        /// <summary>
        /// Defines whether we are increasing by 1..N or by section-number.1..N.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("numbering")]
        public ChangePolicyNumbering? Numbering { get; init; }

        /// <summary>
        /// Defines whether we are resetting numbering to 1 in new sections or continuing the count.
        /// </summary>
        [JsonPropertyName("numberingScope")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ChangePolicyNumberingScope? NumberingScope { get; init; }

        /// <summary>
        /// Defines a starting point for numbering. Otherwise, it's 1. Can be overwritten by custom commands.
        /// </summary>
        [JsonPropertyName("numberingStart")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ChangePolicyNumberingStart? NumberingStart { get; init; }

        /// <summary>
        /// Defines how many digits to include in the Certificate number if numbering by section.number (i.e. Section 4, Certificate 4.1)
        /// </summary>
        [JsonPropertyName("sectionNumbers")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ChangePolicySectionNumbers? SectionNumbers { get; init; }

        /// <summary>
        /// Defines the separator character between the sectionNumber and certificateNumber within the full certificateNumber (i.e. 6.1)
        /// </summary>
        [JsonPropertyName("sectionSeparator")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ChangePolicySectionSeparator? SectionSeparator { get; init; }

        /// <summary>
        /// Define a set of Rectangles for which the change overlays & stamps are not rendered. When provided, overrides the behaviour of QuietZone.
        /// </summary>
        [JsonPropertyName("reservedZones")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public IReadOnlyList<ChangePolicyReservedZone>? ReservedZones { get; init; }
    }
}
