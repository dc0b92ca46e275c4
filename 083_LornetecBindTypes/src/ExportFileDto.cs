using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// One file the export wrote, or its estimate of what it would write.
/// </summary>
public sealed record ExportFileDto
{
    /// <summary>
    /// The file it wrote, or would write.
    /// </summary>
    [JsonPropertyName("name")]
    public required string Name { get; init; }

    /// <summary>
    /// What kind of output file it is.
    /// </summary>
    [JsonPropertyName("kind")]
    public required ExportFileKind Kind { get; init; }

    /// <summary>
    /// How many pages it carries.
    /// </summary>
    [JsonPropertyName("pages")]
    public required int Pages { get; init; }

    /// <summary>
    /// Its size, or its estimated size, in bytes.
    /// </summary>
    [JsonPropertyName("bytes")]
    public required long Bytes { get; init; }

    /// <summary>
    /// Whether these bytes are an estimate, not a measurement of real output.
    /// </summary>
    [JsonPropertyName("estimated")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Estimated { get; init; }

    /// <summary>
    /// The slice of documents the file carries, where there is one.
    /// </summary>
    [JsonPropertyName("range")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ExportFileRangeDto? Range { get; init; }
}
