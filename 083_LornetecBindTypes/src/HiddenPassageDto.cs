/*
 * Locates one hidden passage by mark id, page and a list of PdfRect rectangles. Optional set name
 * and reason code, and two page flags, are written only when set.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types
{
    /// <summary>
    /// Serialized form of a hidden passage on the wire.
    /// </summary>
    public sealed record HiddenPassageDto
    {
        [JsonPropertyName("markId")]
        public required string MarkId { get; init; }
        [JsonPropertyName("page")]
        public required int Page { get; init; }
        [JsonPropertyName("rects")]
        public required IReadOnlyList<PdfRect> Rects { get; init; }

        [JsonPropertyName("setName")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? SetName { get; init; }

        [JsonPropertyName("reasonCode")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? ReasonCode { get; init; }

        /// <summary>
        /// WholePage and PageAsImage are nullable bools, so an unset flag is dropped from the JSON
        /// while an explicit false is still written.
        /// </summary>
        [JsonPropertyName("wholePage")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public bool? WholePage { get; init; }

        [JsonPropertyName("pageAsImage")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public bool? PageAsImage { get; init; }
    }
}
