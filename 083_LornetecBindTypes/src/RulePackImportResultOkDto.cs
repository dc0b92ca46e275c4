using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types
{
    /// <summary>
    /// This data object is returned by Library.ImportRulePackJson(json) where the JSON is a valid form (includes credential paper stocks) and passes the import test.
    /// </summary>
    public sealed record RulePackImportResultOkDto : RulePackImportResultDto
    {
        /// <summary>
        /// Since we are OK, Ok = true. It is always true, and is here for convenience.
        /// </summary>
        [JsonPropertyName("ok")]
        public bool Ok { get; init; } = true;

        /// <summary>
        /// The imported RulePack containing a full, valid myriad of specifications.
        /// </summary>
        [JsonPropertyName("rulePack")]
        public required RulePackDto RulePack { get; init; }
    }
}
