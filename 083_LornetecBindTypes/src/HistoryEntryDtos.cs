using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>One commit's history entry, as shared by document and bundle history.</summary>
public sealed record HistoryRecordDto
{
    /// <summary>Which kind of change the commit was.</summary>
    [JsonPropertyName("transition")]
    public required HistoryTransition Transition { get; init; }

    /// <summary>The user who committed the change.</summary>
    [JsonPropertyName("actor")]
    public required string Actor { get; init; }

    /// <summary>When the commit happened.</summary>
    [JsonPropertyName("at")]
    public required string At { get; init; }

    /// <summary>The transaction the commit belongs to.</summary>
    [JsonPropertyName("txId")]
    public required int TxId { get; init; }

    /// <summary>The rule applied, for a bulk mark.</summary>
    [JsonPropertyName("criteria")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public BulkCriteria? Criteria { get; init; }

    /// <summary>The marks an amend changed.</summary>
    [JsonPropertyName("amended")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public HistoryRecordAmendedDto? Amended { get; init; }

    /// <summary>The typed answer, for a not-for-purpose mark.</summary>
    [JsonPropertyName("notFor")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? NotFor { get; init; }

    /// <summary>The note entered at this step (sparse).</summary>
    [JsonPropertyName("note")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Note { get; init; }

    /// <summary>The carry this step carried onward to its other pages, if it did.</summary>
    [JsonPropertyName("carried")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public MarkCarry? Carried { get; init; }
}

/// <summary>The subject of a bundle-history entry.</summary>
public sealed record HistoryTargetDto
{
    /// <summary>Whether the entry is on a bundle or one of its documents.</summary>
    [JsonPropertyName("scope")]
    public required OperationScope Scope { get; init; }

    /// <summary>The bundle itself, for a bundle-scope entry.</summary>
    [JsonPropertyName("bundleId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? BundleId { get; init; }

    /// <summary>The bundle's name, when it could be resolved.</summary>
    [JsonPropertyName("bundleName")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? BundleName { get; init; }

    /// <summary>The document, for a document-scope entry.</summary>
    [JsonPropertyName("documentId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? DocumentId { get; init; }

    /// <summary>The answer entry, for an answer-scope entry.</summary>
    [JsonPropertyName("entryId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? EntryId { get; init; }

    /// <summary>The one-based page, for an answer-scope entry.</summary>
    [JsonPropertyName("page")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Page { get; init; }
}
