using System.Text.Json.Serialization;

namespace Lornetec.HttpListener.CompareTool.Services;

/// <summary>
/// A single served file belonging to a <see cref="CloudFontLibrary"/> family: the file's name
/// within the family directory together with the weight and style its bytes report.
/// </summary>
public record CloudFontFace(
    [property: JsonPropertyName("file")] string File,
    [property: JsonPropertyName("weight")] int Weight,
    [property: JsonPropertyName("style")] string Style);
