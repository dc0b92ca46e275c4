using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// File destination. Path relative to the <c>local</c> storage provider's configured
/// base directory.
/// </summary>
public sealed record PackOptionsDestinationFileDto : PackOptionsDestinationDto
{
    /// <summary>
    /// Path relative to the <c>local</c> storage provider's configured base directory.
    /// </summary>
    [JsonPropertyName("path")]
    public required string Path { get; init; }
}
