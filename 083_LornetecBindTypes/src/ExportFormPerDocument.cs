using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// One output per document.
/// </summary>
public sealed record ExportFormPerDocument : ExportForm
{
    /// <summary>
    /// The template each document's output file is named by.
    /// </summary>
    [JsonPropertyName("fileNamePattern")]
    public required string FileNamePattern { get; init; }
}
