/*
 * Models Word properties whose value is a set of child elements, namely tab stops and numbering
 * references, and builds them by element name. Each class keys its children so that merging can
 * match them: tab stops by position, numbering children by element name. The factory maps the
 * three known element names to their constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Format.Utils;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;



namespace Lornetec.Docx.Format.Styles;

using Docx = Lornetec.Docx.Schema.XNames.W;

public sealed partial class Tabs : MergedChildrenProperty
{
    /// <summary>
    /// Keys each tab stop by its raw w:pos string, so tab stops at the same position are treated as
    /// the same entry.
    /// </summary>
    protected override IDictionary<string, IReadOnlyXElement> IndexedChildren =>
        Children.ToDictionaryIgnoringDoubles(
            e => e.Attribute(Docx.pos).AssertNotNull().Value
        );

    /// <summary>
    /// Clear tabs sort first with key 0, the rest by parsed position. For example, set tabs at 1440
    /// and 720 plus a clear tab at 2160 come out as clear 2160, set 720, set 1440.
    /// </summary>
    protected override IEnumerable<IReadOnlyXElement> Reorder(
        IEnumerable<IReadOnlyXElement> children
    ) => children.OrderBy(e => e.Attribute(Docx.val)?.Value == "clear"
        ? 0
        : Conversions.ParseUniversalMeasure(e.Attribute(Docx.pos).AssertNotNull().Value)
    );
}

public sealed partial class NumPr : MergedChildrenProperty
{
    private readonly string _numId;
    private readonly string _ilvl;

    public string NumId => _numId;
    public string ILvl => _ilvl;

    /// <summary>
    /// Creates a <see cref="NumPr"/> from the (optional) numid and ilvl values.
    /// </summary>
    public static NumPr From(string? numId, string? ilvl)
    {
        // The children are added in ilvl, numId order, the same order ToXElement writes them.
        List<XElement> children = [];
        if (ilvl is not null)
            children.Add(new XElement(Docx.ilvl, new XAttribute(Docx.val, ilvl)));
        if (numId is not null)
            children.Add(new XElement(Docx.numId, new XAttribute(Docx.val, numId)));

        return new NumPr(children);
    }

    /// <summary>
    /// A null level or id adds no child element, so a partial numbering reference round-trips as it
    /// is.
    /// </summary>
    public override XElement ToXElement() => new XElement(
        Docx.numPr,
        ILvl is null ? null : new XElement(Docx.ilvl, new XAttribute(Docx.val, ILvl)),
        NumId is null ? null : new XElement(Docx.numId, new XAttribute(Docx.val, NumId))
    );

    /// <summary>
    /// Keys by local name ("ilvl" or "numId"), so merging matches the level and the id separately.
    /// </summary>
    protected override IDictionary<string, IReadOnlyXElement> IndexedChildren =>
        Children.ToDictionaryIgnoringDoubles(e => e.Name.LocalName);
}

internal static class MergedChildrenPropertyFactory
{
    /// <summary>
    /// Only these three element names are supported; the key decides which subclass wraps the
    /// children.
    /// </summary>
    private static readonly Dictionary<
        XName, Func<IEnumerable<IReadOnlyXElement>, MergedChildrenProperty>
    > s_creators = new()
    {
        { Docx.pBdr, children => new PBdr(children) },
        { Docx.tabs, children => new Tabs(children) },
        { Docx.numPr, children => new NumPr(children) },
    };

    /// <summary>
    /// An unregistered name throws KeyNotFoundException from the dictionary indexer.
    /// </summary>
    public static MergedChildrenProperty Create(
        XName name, IEnumerable<IReadOnlyXElement> children
    ) => s_creators[name](children);
}
