using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Written to a folder.
/// </summary>
public sealed record ExportDestinationFileDto : ExportDestinationDto
{
    /// <summary>
    /// Path of the folder the output is written to.
    /// </summary>
    [JsonPropertyName("folder")]
    public required string Folder { get; init; }

    /// <summary>
    /// The output base name, without extension.
    /// </summary>
    [JsonPropertyName("fileName")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? FileName { get; init; }
}
