using System.Collections.Generic;
using System.Linq;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Styles;

// Constructors of the merged properties that StylePropertyFactory, MergedAttributePropertyFactory
// and MergedChildrenPropertyFactory call.

public sealed partial class Indent
{
    public Indent(IReadOnlyXElement element) : base(element.Attributes(), element.Name)
    {
    }

    public Indent(IEnumerable<IReadOnlyXAttribute> attributes) : base(attributes, XNames.W.ind)
    {
    }

    /// <summary>
    /// One attribute per meaning: of the aliases for the same side the first one present wins
    /// (character units before twips, start before left, hanging before firstLine).
    /// </summary>
    private Indent GetEffectiveIndent()
    {
        var effective = new[] { LeftIndentAliases, RightIndentAliases, FirstLineIndentAliases }
            .Select(aliases => aliases.Select(Attribute).FirstOrDefault(a => a is not null))
            .Where(a => a is not null)
            .Select(a => a!);
        return new Indent(effective);
    }
}

public sealed partial class PBdr
{
    public PBdr(IReadOnlyXElement element) : this(element.Elements())
    {
    }

    public PBdr(IEnumerable<IReadOnlyXElement> children) : base(children, XNames.W.pBdr)
    {
    }
}

public sealed partial class Tabs
{
    public Tabs(IReadOnlyXElement element) : this(element.Elements())
    {
    }

    public Tabs(IEnumerable<IReadOnlyXElement> children) : base(children, XNames.W.tabs)
    {
    }
}

public sealed partial class NumPr
{
    public NumPr(IReadOnlyXElement element) : this(element.Elements())
    {
    }

    /// <summary>
    /// The level and list id are read from the w:ilvl and w:numId children; a missing child leaves
    /// its value null.
    /// </summary>
    public NumPr(IEnumerable<IReadOnlyXElement> children) : base(children.ToList(), XNames.W.numPr)
    {
        _ilvl = Children.FirstOrDefault(e => e.Name == XNames.W.ilvl)?.Attribute(XNames.W.val)?.Value;
        _numId = Children.FirstOrDefault(e => e.Name == XNames.W.numId)?.Attribute(XNames.W.val)?.Value;
    }
}
