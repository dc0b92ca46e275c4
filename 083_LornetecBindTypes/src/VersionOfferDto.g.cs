#nullable enable
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// One offered version. The <c>adopt</c> sub-object holds the document download details.
/// </summary>
public sealed record class VersionOfferDto
{
    /// <summary>
    /// The id of this specific version.
    /// </summary>
    [JsonPropertyName("documentId")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("ApiDesign", "RS0016:Add public types and members to the declared API", Justification = "Functionally public record member initializer")]
    public required string DocumentId { get; init; }
    /// <summary>
    /// User-assigned title for this version.
    /// </summary>
    [JsonPropertyName("title")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("ApiDesign", "RS0016:Add public types and members to the declared API", Justification = "Functionally public record member initializer")]
    public required string Title { get; init; }
    /// <summary>
    /// Id of the document the offered side is rendered from.
    /// </summary>
    [JsonPropertyName("ofDocumentId")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("ApiDesign", "RS0016:Add public types and members to the declared API", Justification = "Functionally public record member initializer")]
    public required string OfDocumentId { get; init; }
    /// <summary>
    /// Title of the document the offered side is rendered from.
    /// </summary>
    [JsonPropertyName("ofTitle")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("ApiDesign", "RS0016:Add public types and members to the declared API", Justification = "Functionally public record member initializer")]
    public required string OfTitle { get; init; }
    /// <summary>
    /// Download envelope, see <see cref="VersionOfferAdoptDto"/>.
    /// </summary>
    [JsonPropertyName("adopt")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("ApiDesign", "RS0016:Add public types and members to the declared API", Justification = "Functionally public record member initializer")]
    public required VersionOfferAdoptDto Adopt { get; init; }
}
