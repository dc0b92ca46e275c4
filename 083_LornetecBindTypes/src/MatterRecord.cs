/*
 * Defines the JSON shape of one matter event. Id, Kind, Actor, At and Files are required, so
 * System.Text.Json throws when any of them is missing from the input. Every other property is
 * optional and is left out of the output when it is null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>The immutable per-event matter record.</summary>
public sealed record MatterRecord
{
    [JsonPropertyName("id")] public required string Id { get; init; }
    [JsonPropertyName("kind")] public required MatterRecordKind Kind { get; init; }
    [JsonPropertyName("actor")] public required string Actor { get; init; }
    /// <summary>
    /// At is held as a plain string, so serialization does no date parsing or time-zone conversion
    /// on it.
    /// </summary>
    [JsonPropertyName("at")] public required string At { get; init; }

    [JsonPropertyName("bundleId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? BundleId { get; init; }

    [JsonPropertyName("finalNumber")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? FinalNumber { get; init; }

    [JsonPropertyName("destination")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Destination { get; init; }

    /// <summary>
    /// An empty list is still written as []; only null removes the property from the output.
    /// </summary>
    [JsonPropertyName("recipients")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? Recipients { get; init; }

    [JsonPropertyName("sentTo")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<MatterRecordSentTo>? SentTo { get; init; }

    [JsonPropertyName("sentVia")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ExportDestinationDto? SentVia { get; init; }

    /// <summary>
    /// Files has no ignore condition, so every record writes it, as [] when there are no files.
    /// </summary>
    [JsonPropertyName("files")] public required IReadOnlyList<MatterRecordFile> Files { get; init; }

    [JsonPropertyName("status")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public HistoryEntryRecordStatus? Status { get; init; }

    [JsonPropertyName("arrived")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? Arrived { get; init; }

    /// <summary>
    /// Values typed as object are read back as JsonElement rather than strings or numbers, so
    /// readers must unpack them.
    /// </summary>
    [JsonPropertyName("params")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, object?>? Params { get; init; }

    [JsonPropertyName("acknowledgedWarnings")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<ValidationIssueDto>? AcknowledgedWarnings { get; init; }

    [JsonPropertyName("inputs")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public MatterRecordInputs? Inputs { get; init; }
}
