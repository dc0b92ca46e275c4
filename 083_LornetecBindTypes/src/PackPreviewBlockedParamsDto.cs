using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Interpolation variables for the <c>packExternal</c> reason-code in
/// <see cref="PackPreviewBlockedDto"/>.
/// </summary>
public sealed record PackPreviewBlockedParamsDto
{
    /// <summary>
    /// Human-readable audience name interpolated into the reason for the block.
    /// </summary>
    [JsonPropertyName("audience")]
    public required string Audience { get; init; }
}
