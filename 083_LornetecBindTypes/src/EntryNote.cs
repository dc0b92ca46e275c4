using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types
{
    /// <summary>
    /// Per-entry note text and whether it is printed on the project's index.
    /// </summary>
    public sealed record EntryNote
    {
        /// <summary>
        /// Body text of the note.
        /// </summary>
        [JsonPropertyName("text")]
        public required string Text { get; init; } // 1. Text (string, required)

        /// <summary>
        /// When true, the note is printed on the project's index.
        /// </summary>
        [JsonPropertyName("printOnIndex")]
        public required bool PrintOnIndex { get; init; } // 2. PrintOnIndex (bool, required)
    }
}
