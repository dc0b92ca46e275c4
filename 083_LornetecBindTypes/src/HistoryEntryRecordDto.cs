/*
 * Defines the JSON shape of a record entry in history, extending HistoryEntryDto with
 * record-specific members. RecordId, RecordKind, Actor and At are required, so the compiler
 * rejects an object initializer that leaves them out. Every other member is nullable and is
 * dropped from the written JSON when null, rather than written as null.
 */
namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

public sealed record HistoryEntryRecordDto : HistoryEntryDto
{
    [JsonPropertyName("recordId")]
    public required string RecordId { get; init; }

    [JsonPropertyName("recordKind")]
    public required HistoryEntryRecordRecordKind RecordKind { get; init; }

    [JsonPropertyName("bundleId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? BundleId { get; init; }

    [JsonPropertyName("finalNumber"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? FinalNumber { get; init; }

    [JsonPropertyName("actor")]
    public required string Actor { get; init; }

    /// <summary>
    /// Held as a string, so this type neither parses nor checks any timestamp format.
    /// </summary>
    [JsonPropertyName("at")]
    public required string At { get; init; }

    /// <summary>
    /// A null list leaves out the key, while an empty list is still written as [].
    /// </summary>
    [JsonPropertyName("files"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<HistoryEntryFileDto>? Files { get; init; }

    [JsonPropertyName("recipients"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? Recipients { get; init; }

    [JsonPropertyName("sentTo"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<SentToDto>? SentTo { get; init; }

    [JsonPropertyName("sentVia"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ExportDestinationDto? SentVia { get; init; }

    [JsonPropertyName("status"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public HistoryEntryRecordStatus? Status { get; init; }

    [JsonPropertyName("arrived"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? Arrived { get; init; }
}
