/*
 * An operation record bound to JSON names; SubOperations holds more of the same type, so
 * operations form a tree of any depth.
 */
namespace Lornetec.ComparisonData.Converters.Docx
{
    using System.Collections.Generic;
    using System.Text.Json.Serialization;
    public sealed class RawOperation
    {
        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("tokenId")]
        public string TokenId { get; set; }

        [JsonPropertyName("deletionTokenId")]
        public string DeletionTokenId { get; set; }

        [JsonPropertyName("insertionTokenId")]
        public string InsertionTokenId { get; set; }

        [JsonPropertyName("moveName")]
        public string MoveName { get; set; }

        /// <summary>
        /// Null when the JSON omits it, so code walking the tree must treat null like an empty
        /// list.
        /// </summary>
        [JsonPropertyName("subOperations")]
        public List<RawOperation> SubOperations { get; set; }

        [JsonPropertyName("regions")]
        public List<RawRegion> Regions { get; set; }
    }
}
