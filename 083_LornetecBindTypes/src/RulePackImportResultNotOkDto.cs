using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types
{
    /// <summary>
    /// This data object is returned by Library.ImportRulePackJson(json) where the JSON is a valid form (includes credential paper stocks) but fails an import test.
    /// </summary>
    public sealed record RulePackImportResultNotOkDto : RulePackImportResultDto
    {
        /// <summary>
        /// Since we are not OK, Ok = false. It is always false, and is here for convenience.
        /// </summary>
        [JsonPropertyName("ok")]
        public bool Ok { get; init; } = false;

        /// <summary>
        /// A list of one or more errors describing why this RulePack JSON has failed the import test.
        /// </summary>
        [JsonPropertyName("errors")]
        public required IReadOnlyList<RulePackImportResultErrorDto> Errors { get; init; }
    }
}
