/*
 * Pairs a document id and title with a count; it does not derive from the polymorphic
 * blocked-reason base.
 */
namespace Lornetec.Bind.Types;

using System.Text.Json;
using System.Text.Json.Serialization;

public sealed record ExportPreviewBlockedByDocumentDto
{
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    [JsonPropertyName("title")]
    public required string Title { get; init; }

    /// <summary>
    /// Because Count is required, input without a "count" key fails to deserialize.
    /// </summary>
    [JsonPropertyName("count")]
    public required int Count { get; init; }
}
