/*
 * Describes one file inside a matter event: Name and Sha256 are required, while the page range and
 * document id are optional and left out of the output when null.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>One entry in a matter record's `files` array.</summary>
public sealed record MatterRecordFile
{
    [JsonPropertyName("name")] public required string Name { get; init; }
    [JsonPropertyName("sha256")] public required string Sha256 { get; init; }

    /// <summary>
    /// FirstPage and LastPage are optional independently, so a record can carry one without the
    /// other.
    /// </summary>
    [JsonPropertyName("firstPage")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? FirstPage { get; init; }

    [JsonPropertyName("lastPage")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? LastPage { get; init; }

    [JsonPropertyName("documentId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? DocumentId { get; init; }
}
