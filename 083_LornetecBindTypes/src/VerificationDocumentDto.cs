/*
 * Immutable record that maps one document's verification result to JSON: entry id, title, count of
 * removed marks and status, all required when created.
 */
#nullable enable

namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

public sealed record VerificationDocumentDto
{
    [JsonPropertyName("entryId")]
    public required string EntryId { get; init; }

    [JsonPropertyName("documentTitle")]
    public required string DocumentTitle { get; init; }

    [JsonPropertyName("marksRemoved")]
    public required int MarksRemoved { get; init; }

    [JsonPropertyName("status")]
    public required VerificationDocumentStatus Status { get; init; }
}
