#nullable enable
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Shape returned for a viewer link.
/// </summary>
public sealed record class ViewUrlDto
{
    /// <summary>
    /// Absolute viewer URL.
    /// </summary>
    [JsonPropertyName("url")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("ApiDesign", "RS0016:Add public types and members to the declared API", Justification = "Functionally public record member initializer")]
    public required string Url { get; init; }
}
