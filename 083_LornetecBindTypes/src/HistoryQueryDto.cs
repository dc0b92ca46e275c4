/*
 * Carries the filters and paging settings of a history query as JSON. Only Show and Limit are
 * required. Each filter is nullable, and when null its key is left out of the written JSON, so the
 * output holds only the filters that were set. Init-only setters fix an instance once it is built.
 */
namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

public sealed record HistoryQueryDto
{
    [JsonPropertyName("scope"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public HistoryQueryScope? Scope { get; init; }

    [JsonPropertyName("chain"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ScopeRefDto? Chain { get; init; }

    [JsonPropertyName("bundleId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? BundleId { get; init; }

    [JsonPropertyName("documentId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? DocumentId { get; init; }

    [JsonPropertyName("entryId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? EntryId { get; init; }

    [JsonPropertyName("operationId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? OperationId { get; init; }

    [JsonPropertyName("groupId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? GroupId { get; init; }

    /// <summary>
    /// Null leaves out the key, but an empty list is still written as [], which is a different
    /// payload.
    /// </summary>
    [JsonPropertyName("kinds"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<HistoryKind>? Kinds { get; init; }

    [JsonPropertyName("actor"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Actor { get; init; }

    [JsonPropertyName("show")]
    public required HistoryQueryShow Show { get; init; }

    [JsonPropertyName("cursor"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Cursor { get; init; }

    /// <summary>
    /// As a non-nullable int with no ignore condition, Limit is always written, even when it is 0.
    /// </summary>
    [JsonPropertyName("limit")]
    public required int Limit { get; init; }
}
