/*
 * Immutable record for one sample in a decision group, linking an operation id to a document id, a
 * page number and a text snippet.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record DecisionGroupSampleDto
{
    [JsonPropertyName("operationId")]
    public required string OperationId { get; init; }

    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    [JsonPropertyName("page")]
    public required int Page { get; init; }

    [JsonPropertyName("snippet")]
    public required string Snippet { get; init; }
}
