using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types
{
    /// <summary>
    /// One content rendering in the project manifest.
    /// </summary>
    public sealed record Entry
    {
        /// <summary>
        /// Stable across the project's lifetime; never reassigned.
        /// </summary>
        [JsonPropertyName("id")]
        public required string Id { get; init; } // 1. Id (string, required)

        /// <summary>
        /// Reference to document content; null when content was provided
        /// as inline files (raw entry).
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull), JsonPropertyName("documentId")]
        public string? DocumentId { get; init; } // 2. DocumentId (string?)

        /// <summary>
        /// Project-internal identifier chosen by the caller.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull), JsonPropertyName("title")]
        public string? Title { get; init; } // 3. Title (string?)

        /// <summary>
        /// 0-based pages to include. <c>null</c> = whole document.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull), JsonPropertyName("pageSelection")]
        public IReadOnlyList<int>? PageSelection { get; init; } // 4. PageSelection (IReadOnlyList<int>?)

        /// <summary>
        /// Lifecycle state.
        /// </summary>
        [JsonPropertyName("state")]
        public required EntryState State { get; init; } // 5. State (EntryState)

        /// <summary>
        /// Justification text. Set when excluded by the user.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull), JsonPropertyName("excludedReason")]
        public string? ExcludedReason { get; init; } // 6. ExcludedReason (string?)

        /// <summary>
        /// What removed this entry from published content. Only meaningful
        /// on <see cref="EntryState.Excluded"/> entries; null for entries
        /// in any other state.
        /// </summary>
        [JsonPropertyName("removalKind")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public RemovalKind? RemovalKind { get; init; } // 7. RemovalKind (RemovalKind?)

        /// <summary>
        /// Cause of removal. Null for user exclusions and for entries in
        /// any other state.
        /// </summary>
        [JsonPropertyName("removalReason")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public RemovalReason? RemovalReason { get; init; } // 8. RemovalReason (RemovalReason?)

        /// <summary>
        /// New entry id for a superseded entry. Null otherwise.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull), JsonPropertyName("replacedBy")]
        public string? ReplacedBy { get; init; } // 9. ReplacedBy (string?)

        /// <summary>
        /// Snapshot of the document version. Null when unset.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull), JsonPropertyName("sourceVersion")]
        public int? SourceVersion { get; init; } // 10. SourceVersion (int?)

        /// <summary>
        /// User-toggled pin flag.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull), JsonPropertyName("pinned")]
        public bool? Pinned { get; init; } // 11. Pinned (bool?)

        /// <summary>
        /// Null when unset. The Bind service does not interpret this field.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull), JsonPropertyName("addedForFinal")]
        public int? AddedForFinal { get; init; } // 12. AddedForFinal (int?)

        /// <summary>
        /// Null when unset. The Bind service does not interpret this field.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull), JsonPropertyName("party")]
        public string? Party { get; init; } // 13. Party (string?)

        /// <summary>
        /// Per-entry note. Null when unset.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull), JsonPropertyName("note")]
        public EntryNote? Note { get; init; } // 14. Note (EntryNote?)

        /// <summary>
        /// Free-form text. Null when unset.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull), JsonPropertyName("fills")]
        public string? Fills { get; init; } // 15. Fills (string?)
    }
}
