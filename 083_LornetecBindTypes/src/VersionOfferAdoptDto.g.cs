#nullable enable
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Carries the <c>adopt</c> envelope of an offered version.
/// </summary>
public sealed record class VersionOfferAdoptDto
{
    /// <summary>
    /// Source version that was adopted.
    /// </summary>
    [JsonPropertyName("sourceVersion")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("ApiDesign", "RS0016:Add public types and members to the declared API", Justification = "Functionally public record member initializer")]
    public required int SourceVersion { get; init; }
    /// <summary>
    /// SHA-256 of the document bytes.
    /// </summary>
    [JsonPropertyName("sha256")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("ApiDesign", "RS0016:Add public types and members to the declared API", Justification = "Functionally public record member initializer")]
    public required string Sha256 { get; init; }
    /// <summary>
    /// Document format. Omitted from the JSON when <c>null</c>.
    /// </summary>
    [JsonPropertyName("format")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("ApiDesign", "RS0016:Add public types and members to the declared API", Justification = "Functionally public record member initializer")]
    public string? Format { get; init; } = default;
    /// <summary>
    /// Page count, when known. Omitted from the JSON when <c>null</c>.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("pageCount")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("ApiDesign", "RS0016:Add public types and members to the declared API", Justification = "Functionally public record member initializer")]
    public int? PageCount { get; init; } = default;
}
