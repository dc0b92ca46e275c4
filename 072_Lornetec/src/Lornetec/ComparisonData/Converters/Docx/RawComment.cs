/*
 * Holds one comment as read from the raw comparison JSON, each property bound to the camelCase key
 * named in its attribute; every field except Id may be absent and then stays null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.ComparisonData.Converters.Docx
{
    public sealed class RawComment
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("date")]
        public string? Date { get; set; }

        [JsonPropertyName("author")]
        public string? Author { get; set; }

        [JsonPropertyName("initials")]
        public string? Initials { get; set; }

        [JsonPropertyName("tokenId")]
        public string? TokenId { get; set; }

        [JsonPropertyName("operations")]
        public List<RawOperation>? Operations { get; set; }

        [JsonPropertyName("threadRootId")]
        public string? ThreadRootId { get; set; }

        [JsonPropertyName("resolved")]
        public bool? Resolved { get; set; }

#nullable disable
        /// <summary>
        /// Sets Id to an empty string, so a comment whose JSON has no id key still has a non-null
        /// Id.
        /// </summary>
        public RawComment()
        {
            Id = string.Empty;
        }
#nullable restore
    }
}
