/*
 * Immutable JSON record for one source-change operation, giving its id, kind, title, state,
 * free-form params and the bundles that use it.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record SourceChangeDto
{
    [JsonPropertyName("operationId")]
    public required string OperationId { get; init; }

    [JsonPropertyName("kind")]
    public required SourceChangeKind Kind { get; init; }

    [JsonPropertyName("documentId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? DocumentId { get; init; }

    [JsonPropertyName("title")]
    public required string Title { get; init; }

    /// <summary>
    /// Values are typed as object, so System.Text.Json writes each one by its runtime type.
    /// </summary>
    [JsonPropertyName("params")]
    public required IReadOnlyDictionary<string, object?> Params { get; init; }

    [JsonPropertyName("state")]
    public required OperationState State { get; init; }

    [JsonPropertyName("usedIn")]
    public required IReadOnlyList<SourceChangeUsedInDto> UsedIn { get; init; }
}
