using System.Collections;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Utils;

internal static class DocxUtils
{
    public static bool IsEqualUpToNormalisation(this IReadOnlyXElement left, IReadOnlyXElement right)
    {
        var xleft = ElementNormaliser.NormaliseElement(left);
        var xright = ElementNormaliser.NormaliseElement(right);
        return XNode.DeepEquals(xleft, xright);
    }
    
    /// <summary>
    /// Tries to clone the specified element and update relationship ids referred to within.
    /// </summary>
    /// <remarks>
    /// After cloning an element, if there are child elements that make references to other parts, we need to import
    /// those other relationship parts, create new relationship entries and ensure the reference in the cloned element
    /// is updated to point to the new relationship ID.
    /// </remarks>
    public static XElement CloneElementAndUpdateRelationships(this IReadOnlyXElement element, IReadOnlyDocxPart srcPart, DocxPart destPart, bool failSilently = true)
    {
        var cloned = element.Clone();
        // Attributes are collected once from the whole subtree, so each relationship attribute is
        // visited and rewritten exactly once.
        var attrs = cloned.DescendantsAndSelf().SelectMany(e => e.Attributes()); // To avoid double counting
        foreach (var attr in attrs)
        {
            // Only these relationship-namespace attribute names are treated as part references;
            // other attributes keep their value.
            if (attr.Name.IsAnyOf(_relationshipIdentifierNames))
            {
                // The returned id names the relationship created in destPart. With failSilently
                // the copy may not fail even when the source relationship cannot be resolved.
                attr.Value = destPart.CopyRelationshipAndAssociatedData(srcPart, attr.Value, failSilently);
            }
        }
        return cloned;
    }
    
    /// <summary>
    /// Each entry is a factory, so every call yields a fresh element that callers can attach or
    /// modify without sharing one instance. Measurements are in twentieths of a point, e.g. 1440
    /// for a one-inch margin and 11906 by 16838 for the page size.
    /// </summary>
    private static readonly Dictionary<XName, Func<XElement>> _sectPrDefaults = new()
    {
        { XNames.W.footnotePr, () => new(XNames.W.footnotePr) },
        { XNames.W.endnotePr, () => new(XNames.W.endnotePr) },
        { XNames.W.type, () => new(XNames.W.type, new XAttribute(XNames.W.val, "nextPage")) },
        { XNames.W.pgSz, () => new(
            XNames.W.pgSz,
            new XAttribute(XNames.W.w, "11906"),
            new XAttribute(XNames.W.h, "16838"),
            new XAttribute(XNames.W.code, "0")
        ) },
        { XNames.W.pgMar, () => new(
            XNames.W.pgMar,
            new XAttribute(XNames.W.top, "1440"),
            new XAttribute(XNames.W.right, "1440"),
            new XAttribute(XNames.W.bottom, "1440"),
            new XAttribute(XNames.W.left, "1440"),
            new XAttribute(XNames.W.header, "708"),
            new XAttribute(XNames.W.footer, "708"),
            new XAttribute(XNames.W.gutter, "0")
        ) },
        { XNames.W.paperSrc, () => new(
            XNames.W.paperSrc,
            new XAttribute(XNames.W.first, "0"),
            new XAttribute(XNames.W.other, "0")
        ) },
        { XNames.W.pgBorders, () => new(
            XNames.W.pgBorders,
            new XElement(
                XNames.W.top,
                new XAttribute(XNames.W.val, "none"),
                new XAttribute(XNames.W.sz, "0"),
                new XAttribute(XNames.W.space, "0"),
                new XAttribute(XNames.W.color, "auto")
            ),
            new XElement(
                XNames.W.left,
                new XAttribute(XNames.W.val, "none"),
                new XAttribute(XNames.W.sz, "0"),
                new XAttribute(XNames.W.space, "0"),
                new XAttribute(XNames.W.color, "auto")
            ),
            new XElement(
                XNames.W.bottom,
                new XAttribute(XNames.W.val, "none"),
                new XAttribute(XNames.W.sz, "0"),
                new XAttribute(XNames.W.space, "0"),
                new XAttribute(XNames.W.color, "auto")
            ),
            new XElement(
                XNames.W.right,
                new XAttribute(XNames.W.val, "none"),
                new XAttribute(XNames.W.sz, "0"),
                new XAttribute(XNames.W.space, "0"),
                new XAttribute(XNames.W.color, "auto")
            )
        ) },
        { XNames.W.lnNumType, () => new(XNames.W.lnNumType, new XAttribute(XNames.W.countBy, "0")) },
        { XNames.W.pgNumType, () => new(XNames.W.pgNumType) },
        { XNames.W.cols, () => new(XNames.W.cols, new XAttribute(XNames.W.num, "1")) },
        { XNames.W.formProt, () => new(XNames.W.formProt, new XAttribute(XNames.W.val, "0")) },
        { XNames.W.vAlign, () => new(XNames.W.vAlign, new XAttribute(XNames.W.val, "center")) },
        { XNames.W.noEndnote, () => new(XNames.W.noEndnote, new XAttribute(XNames.W.val, "0")) },
        { XNames.W.titlePg, () => new(XNames.W.titlePg, new XAttribute(XNames.W.val, "0")) },
        { XNames.W.textDirection, () => new(XNames.W.textDirection, new XAttribute(XNames.W.val, "lr")) },
        { XNames.W.bidi, () => new(XNames.W.bidi, new XAttribute(XNames.W.val, "0")) },
        { XNames.W.rtlGutter, () => new(XNames.W.rtlGutter, new XAttribute(XNames.W.val, "0")) },
        { XNames.W.docGrid, () => new(XNames.W.docGrid, new XAttribute(XNames.W.linePitch, "360")) },

        // https://learn.microsoft.com/en-us/dotnet/api/documentformat.openxml.wordprocessing.sectionproperties?view=openxml-3.3.0
        // > An enhanced wordprocessingml element to determine the appearance of footnotes for last pages of this section.
        { XNames.W15.footnoteColumns, () => new(XNames.W15.footnoteColumns, new XAttribute(XNames.W.val, "0")) },
    };

    /// <summary>
    /// Attribute names in the relationship namespace that hold relationship ids to be remapped when
    /// cloning.
    /// </summary>
    private static readonly XName[] _relationshipIdentifierNames = {
        XNames.R.blip, XNames.R.cs, XNames.R.dm, XNames.R.embed, XNames.R.href, XNames.R.id, XNames.R.link,
        XNames.R.lo, XNames.R.pict, XNames.R.qs,
    };
    
	public static XElement GetSectPrDefault(XName name)
    {
        // Unknown names throw rather than return null, so every sectPr child a caller asks for
        // must be listed above.
        if (_sectPrDefaults.TryGetValue(name, out var value)) return value();
        throw new ArgumentOutOfRangeException(nameof(name), name, "unknown property of sectPr");
    }
    
    /// <summary>
    /// If we have simply inserted or deleted a new element, we want to use all the namespaces from either the left
    /// or right element, so the inserted/deleted elements have increased compatability due to including all the
    /// namespaces they ought to.
    ///
    /// For example, the left and right element:
    /// <code>
    /// &lt;Left Ignorable="question mark" Ignorable="tilde"/&gt;
    /// &lt;Right Ignorable="question mark"/&gt;
    /// </code>
    ///
    /// This method will produce an element like the following, combining the namespace declarations from both left
    /// and right elements i.e.
    /// <code>
    /// &lt;Revised Ignorable="question mark" Ignorable="tilde"/&gt;
    /// </code>
    /// </summary>
    public static void MergeNamespaceDeclarations(
        IReadOnlyXElement leftElement,
        IReadOnlyXElement rightElement,
        XElement revisedElement)
    {
        // Merging only makes sense between versions of the same element; the revised element
        // receives the result.
        Assert.That(leftElement.Name == rightElement.Name, "leftElement.Name == rightElement.Name");
        Assert.That(rightElement.Name == revisedElement.Name, "leftElement.Name == revisedElement.Name");

        // First remove any existing namespaces, because just copying the attributes will overwrite the first one
        // if the revised element already has namespaces.
        revisedElement.Attributes()
            .Where(a => a.IsNamespaceDeclaration || a.Name == XNames.MC.Ignorable)
            .Remove();

        // Materialised with ToArray so the lazy iterator runs fully before revisedElement is
        // changed.
        var mergedNamespaces = GetMergedNamespaceDeclarations(leftElement, rightElement);
        revisedElement.Add(mergedNamespaces.ToArray());
    }

    public static IEnumerable<IReadOnlyXAttribute> GetMergedNamespaceDeclarations(
        IReadOnlyXElement leftElement,
        IReadOnlyXElement rightElement)
    {
        var leftNamespaces = leftElement.Attributes().Where(a => a.IsNamespaceDeclaration).ToArray();
        var rightNamespaces = rightElement.Attributes().Where(a => a.IsNamespaceDeclaration).ToArray();

        // Onto record semantics, a developer may have an element with 2 attributes of the same name. Because
        // of how the API implements semantics, the second one will stamp on the first.
        // For example see the following code:
        // ```
        // var element = new XElement("Wrong") { new XAttribute("Ignorable", "value1"), new XAttribute("Ignorable", "value2") };
        // foreach (var attr in element.Attributes())
        //     Console.Write(attr);
        // ```
        // This will output `Ignorable="value2"` and lose `Ignorable="value1"`.
        //
        // Below is the replication of that behaviour: the last attribute of each name wins.
        var mergedNamespaces = leftNamespaces.Concat(rightNamespaces).GroupBy(ns => ns.Name)
            .Select(g => g.Last());
        foreach (var ns in mergedNamespaces)
            yield return ns;

        var leftIgnorableNamespaces = GetIgnorableNamespaces(leftElement).ToList();
        var rightIgnorableNamespaces = GetIgnorableNamespaces(rightElement).ToList();

        // No Ignorable attribute is emitted when neither side has one.
        if (!leftIgnorableNamespaces.Any() && !rightIgnorableNamespaces.Any())
            yield break;

        // Union keeps left order first and drops duplicates. For left "w14 w15" and right "w15
        // w16" the result is "w14 w15 w16".
        var mergedIgnorables = string.Join(" ", leftIgnorableNamespaces.Union(rightIgnorableNamespaces));

        // We can only have one `Ignorable` namespace.
        yield return new XAttribute(XNames.MC.Ignorable, mergedIgnorables);
    }

    public static IEnumerable<string> GetIgnorableNamespaces(IReadOnlyXElement element)
    {
        // Splitting on single spaces can yield empty entries when the value has repeated or edge
        // spaces. A missing attribute gives an empty sequence.
        IEnumerable<string>? ignorable = element.Attribute(XNames.MC.Ignorable)?.Value.Split(' ');
        return ignorable ?? [];
    }
}
