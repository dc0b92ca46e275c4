/*
 * Describes one text stamp as an immutable record: its content, which pages it applies to, where
 * it sits on the page, how it is styled, and how it behaves when it would cover page content.
 */
namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

public sealed record StampDefinition // VERY IMPORTANT: serialization system will fail if this is anything other than a class type.
{
    /// <summary>
    /// Every property is required, so initializers must set all of them and System.Text.Json
    /// rejects JSON that omits any of these names.
    /// </summary>
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("content")]
    public required string Content { get; init; }

    [JsonPropertyName("appliesTo")]
    public required StampDefinitionAppliesTo AppliesTo { get; init; }

    [JsonPropertyName("includeFrontMatter")]
    public required bool IncludeFrontMatter { get; init; }

    /// <summary>
    /// Placement reuses the reserved-zone edge type from change policies.
    /// </summary>
    [JsonPropertyName("edge")]
    public required ChangePolicyReservedZoneEdge Edge { get; init; }

    [JsonPropertyName("alignment")]
    public required StampDefinitionAlignment Alignment { get; init; }

    [JsonPropertyName("marginPt")]
    public required double MarginPt { get; init; }

    [JsonPropertyName("font")]
    public required PdfFont Font { get; init; }

    [JsonPropertyName("fontSizePt")]
    public required double FontSizePt { get; init; }

    [JsonPropertyName("bold")]
    public required bool Bold { get; init; }

    [JsonPropertyName("boxed")]
    public required bool Boxed { get; init; }

    [JsonPropertyName("whenCoveringContent")]
    public required StampDefinitionWhenCoveringContent WhenCoveringContent { get; init; }
}
