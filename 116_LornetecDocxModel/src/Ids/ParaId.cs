/*
 * Reads a paragraph identifier from one of several namespaced attributes, giving null when the
 * element or attribute is missing.
 */
using Lornetec.Xml;
using Lornetec.Docx.Schema;

#nullable enable
namespace Lornetec.Docx.Model.Ids;

public sealed record ParaId(string Id)
{
    public string Id { get; init; } = Id;
    /// <summary>
    /// Maps a missing value to null instead of an id.
    /// </summary>
    private static ParaId? From(string? id) => id is null ? null : new (id);
    public static ParaId? FromW14(IReadOnlyXElement? e) =>
        From(e?.Attribute(XNames.W14.paraId)?.Value);

    public static ParaId? FromW15(IReadOnlyXElement? e) =>
        From(e?.Attribute(XNames.W15.paraId)?.Value);

    /// <summary>
    /// Reads the parent paragraph id, not the element's own.
    /// </summary>
    public static ParaId? FromW15Parent(IReadOnlyXElement? e) =>
        From(e?.Attribute(XNames.W15.paraIdParent)?.Value);

    public static ParaId? FromW16Cid(IReadOnlyXElement? e) =>
        From(e?.Attribute(XNames.W16cid.paraId)?.Value);

    public override string ToString() => Id;
}
