using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// A pixel-radio-free content image on a page, geometry only. The Mind renders the
/// page, so it indexes these by origin native <c>imageRef</c> against the
/// quads it already reads from <c>pdf.document.page.geometry</c> and turns the
/// valid concordance into <c>ImageFill</c> candidates. The bound fetches no
/// bytes and <c>imageRef</c> fills under the bound principal's visibility
/// grammar; the authority disclaims
/// deployment-principal visibility. Distinct from the
/// <c>ImageCandidate</c> inside <c>HtmlBoundProjection</c> and the
/// <c>ImageFillCandidate*Dto</c> family.
/// </summary>
public sealed record PageGeometryImageDto
{
    /// <summary>Origin-native, non-guessable ref against <c>graph.node.image</c>; not a delegated fetch ticket.</summary>
    [JsonPropertyName("imageRef")]
    public required string ImageRef { get; init; }

    /// <summary>Page geometry, top-left origin, points.</summary>
    [JsonPropertyName("rect")]
    public required PdfRect Rect { get; init; }
}
