/*
 * Root shape of the docx comparison payload, bound to JSON names; each list stays null when its
 * property is absent, and InlineMarkupScheme is kept as an unparsed element.
 */
namespace Lornetec.ComparisonData.Converters.Docx
{
    using System.Collections.Generic;
    using System.Text.Json.Serialization;
    using System.Text.Json;
    public sealed class RawDocxData
    {
        [JsonPropertyName("documentTokens")]
        public List<RawToken> DocumentTokens { get; set; }

        [JsonPropertyName("operations")]
        public List<RawOperationPartPair> Operations { get; set; }

        [JsonPropertyName("inlineMarkupScheme")]
        public JsonElement? InlineMarkupScheme { get; set; }

        [JsonPropertyName("comments")]
        public List<RawComment> Comments { get; set; }
    }
}
