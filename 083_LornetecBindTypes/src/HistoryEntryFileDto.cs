using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types
{
    /// <summary>A file attached to a history entry.</summary>
    public sealed record class HistoryEntryFileDto
    {
        /// <summary>The file's display name.</summary>
        [JsonPropertyName("name")]
        public required string Name { get; init; }

        /// <summary>The SHA-256 of the file.</summary>
        [JsonPropertyName("sha256")]
        public required string Sha256 { get; init; }

        /// <summary>The first affected page, when the file has pages.</summary>
        [JsonPropertyName("firstPage")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? FirstPage { get; init; }

        /// <summary>The last affected page, when the file has pages.</summary>
        [JsonPropertyName("lastPage")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? LastPage { get; init; }

        /// <summary>
        /// The document this file belongs to.
        /// </summary>
        [JsonPropertyName("documentId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? DocumentId { get; init; }
    }
}
