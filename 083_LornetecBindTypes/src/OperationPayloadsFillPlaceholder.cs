using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Payload after an Editor fills the placeholder it just read.
/// </summary>
public sealed record OperationPayloadsFillPlaceholder
{
    /// <summary>
    /// The entry in ArtworkBindings.Entries the Editor just filled.
    /// </summary>
    [JsonPropertyName("entryId")]
    public required string EntryId { get; init; }

    /// <summary>
    /// The document the Editor filled the entry with.
    /// </summary>
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }
}
