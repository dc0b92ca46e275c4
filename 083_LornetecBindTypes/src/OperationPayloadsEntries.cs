using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>Link entries, one per library document, as children of an existing node.</summary>
public sealed record OperationPayloadsAddEntries
{
    [JsonPropertyName("documentIds")]
    public required IReadOnlyList<string> DocumentIds { get; init; }

    /// <summary>
    /// Drop target; with no parent the entries go under the supplementary documents.
    /// </summary>
    [JsonPropertyName("parentId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ParentId { get; init; }

    /// <summary>0-based index within the parent's children.</summary>
    [JsonPropertyName("index")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Index { get; init; }
}

/// <summary>A redaction over rectangles on one page.</summary>
public sealed record OperationPayloadsRedactRects
{
    [JsonPropertyName("redactionSetId")]
    public required string RedactionSetId { get; init; }

    [JsonPropertyName("rects")]
    public required IReadOnlyList<PdfRect> Rects { get; init; }

    [JsonPropertyName("reasonCode")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ReasonCode { get; init; }

    [JsonPropertyName("intent")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public MarkIntent? Intent { get; init; }

    /// <summary>The text the rectangles cover, when a find produced them.</summary>
    [JsonPropertyName("snippet")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Snippet { get; init; }
}

/// <summary>Points an unreachable document at a new location.</summary>
public sealed record OperationPayloadsRelink
{
    [JsonPropertyName("ref")]
    public required SourceRef Ref { get; init; }

    /// <summary>Message parameters, e.g. the "from" and "to" locations.</summary>
    [JsonPropertyName("params")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, object?>? Params { get; init; }
}

/// <summary>Takes a document out of the library.</summary>
public sealed record OperationPayloadsRemoveFromLibrary
{
    /// <summary>
    /// True also takes the document out of the bundles using it; only finalised bundles then refuse.
    /// </summary>
    [JsonPropertyName("fromBundles")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? FromBundles { get; init; }
}

/// <summary>Removes any matter term whose text is this text.</summary>
public sealed record OperationPayloadsRemoveMatterTerm
{
    [JsonPropertyName("text")]
    public required string Text { get; init; }
}
