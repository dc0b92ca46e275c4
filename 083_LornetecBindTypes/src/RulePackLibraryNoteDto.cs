using System.Linq;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types
{
    /// <summary>
    /// Metadata that is added when getting a RulePack from a library registry or fetchable.
    /// </summary>
    public sealed record RulePackLibraryNoteDto
    {
        /// <summary>
        /// True if it can WithdrawRuleBook() successfully.
        /// </summary>
        [JsonPropertyName("withdrawn")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public bool? Withdrawn { get; init; }

        // Omit when version is current
        /// <summary>
        /// If present, this is the newer version available for this RulePack ID. Can be overwritten.
        /// </summary>
        [JsonPropertyName("offeredVersion")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? OfferedVersion { get; init; }

        /// <summary>
        /// If true, there is another RulePack with the same ID but with a different version.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("clash")]
        public bool? Clash { get; init; }
    }
}
