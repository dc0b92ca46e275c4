#nullable enable
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Watermark variant with custom text.
/// </summary>
public sealed record class WatermarkCustomDto : WatermarkDto
{
    /// <summary>
    /// Watermark text.
    /// </summary>
    [JsonPropertyName("text")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("ApiDesign", "RS0016:Add public types and members to the declared API", Justification = "Functionally public record member initializer")]
    public required string Text { get; init; }
}
