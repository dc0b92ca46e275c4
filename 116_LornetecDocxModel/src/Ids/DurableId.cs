using Lornetec.Xml;
using Lornetec.Docx.Schema;

#nullable enable
namespace Lornetec.Docx.Model.Ids;

/// <summary>
/// The durable id of a numbering instance or a modern comment (w16cid:durableId /
/// w16cex:durableId); record gives value equality on the text.
/// </summary>
public sealed record DurableId(string Id)
{
    public string Id { get; init; } = Id;

    /// <summary>
    /// A null element or a missing attribute gives null.
    /// </summary>
    private static DurableId? From(string? id) => id is null ? null : new (id);

    public static DurableId? FromW16Cid(IReadOnlyXElement? e) =>
        From(e?.Attribute(XNames.W16cid.durableId)?.Value);

    public static DurableId? FromW16Cex(IReadOnlyXElement? e) =>
        From(e?.Attribute(XNames.W16cex.durableId)?.Value);

    public override string ToString() => Id;
}
