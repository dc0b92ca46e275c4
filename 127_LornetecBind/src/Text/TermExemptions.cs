using System.Text.Json.Serialization;

namespace Lornetec.Bind.Text;

/// <summary>
/// The overlap-exemption set of the matched, anchored manifest terms. Each entry is a finding's <em>own</em> geometry —
/// the matched term's quad where it was located as visible text, or the structural object's own bounds — and none is ever
/// widened: an undersized exemption would guard a redaction block nothing redacts.
/// </summary>
/// <param name="ByPage">The exempted geometry per page, in page space.</param>
/// <param name="Objects">The exempted structural objects.</param>
public sealed record TermExemptions(
    [property: JsonPropertyName("by_page")] IReadOnlyDictionary<int, IReadOnlyList<Quad>> ByPage,
    [property: JsonPropertyName("objects")] IReadOnlyList<ObjectRef> Objects)
{
    /// <summary>No exemptions: the other modes carve nothing.</summary>
    public static TermExemptions None { get; } =
        new(new Dictionary<int, IReadOnlyList<Quad>>(), Array.Empty<ObjectRef>());

    /// <summary>The exempted geometry on the given page: empty where nothing is exempt there.</summary>
    public IReadOnlyList<Quad> On(int page) =>
        ByPage.TryGetValue(page, out var quads) ? quads : Array.Empty<Quad>();
}
