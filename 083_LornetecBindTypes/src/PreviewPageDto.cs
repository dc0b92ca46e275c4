using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>One segment's preview page on the note sidecar — its place, so a subscriber can take it off the wire.</summary>
public sealed record PreviewPageDto
{
    /// <summary>The page's number.</summary>
    [JsonPropertyName("page")]
    public required int Page { get; init; }

    /// <summary>The entry's id — the segment the page belongs to.</summary>
    [JsonPropertyName("entryId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? EntryId { get; init; }

    /// <summary>That entry's heading text.</summary>
    [JsonPropertyName("title"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Title { get; init; }

    /// <summary>True if this is the segment's first page — its subheading — as opposed to a continuation.</summary>
    [JsonPropertyName("first")]
    public required bool First { get; init; }

    /// <summary>The read-slot the writer's copy of the image holds.</summary>
    [JsonPropertyName("stamp")]
    public required string Stamp { get; init; }
}
