using Lornetec.Utilities.NetStandard.Extensions;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using Attribute = System.Attribute;

namespace Lornetec.Docx.Model;

/// <summary>
/// Represents XML namespace declarations for a particular XML file.  Each part has its own local namespace
/// declarations.  These match the declarations in the root XML element, but they have been read and broken
/// into an easily searchable format.
/// 
/// Note that most namespace declarations appear in each Word document, with one or two outliers.  Some of the
/// less-common namespaces are w18, which was added in 2010, and w16cid, which was added in 2016.
/// </summary>
public class NamespaceDeclarations : IReadOnlyNamespaceDeclarations
{
    IReadOnlyList<NamespaceDeclaration> IReadOnlyNamespaceDeclarations.Declarations => Declarations;

    IReadOnlyList<XNamespace> IReadOnlyNamespaceDeclarations.IgnoredNamespaces => IgnoredNamespaces;

    /// <summary>
    /// Order is kept as read and is the order in which ToXAttributes writes the declarations back.
    /// </summary>
    public required List<NamespaceDeclaration> Declarations { get; init; }

    /// <summary>
    /// The namespaces that are ignored for forwards and backwards compatibility purposes according to mc:Ignorable
    /// </summary>
    public required List<XNamespace> IgnoredNamespaces { get; init; }
    

    /// <summary>
    /// Constructs a new NamespaceDeclarations object from the declared namespaces of the root XML element.
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    public static NamespaceDeclarations From(IReadOnlyXElement element) =>
        From(element.Attributes().Where(a => (XNamespace)a.Name.NamespaceName == XNamespace.Xmlns), element.Attribute(XNames.MC.Ignorable));

    /// <summary>
    /// The default namespace declarations that are attributes in the &lt;w:document&gt;:
    ///
    /// xml:space="preserve" mc:Ignorable="w14 w16cex w16cid w16 w16se w16du w16sdtdh w16sdtfl w16sdtn w18 w15" xmlns:ve="http://schemas.openxmlformats.org/markup-compatibility/2006" xmlns:o="urn:schemas-microsoft-com:office:office" xmlns:r="http://schemas.openxmlformats.org/officeDocument/2006/relationships" xmlns:m="http://schemas.openxmlformats.org/officeDocument/2006/math" xmlns:v="urn:schemas-microsoft-com:vml" xmlns:wp14="http://schemas.microsoft.com/office/word/2010/wordprocessingDrawing" xmlns:wp="http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing" xmlns:w10="urn:schemas-microsoft-com:office:word" xmlns:w="http://schemas.openxmlformats.org/wordprocessingml/2006/main" xmlns:w14="http://schemas.microsoft.com/office/word/2010/wordml" xmlns:w15="http://schemas.microsoft.com/office/word/2012/wordml" xmlns:w16cex="http://schemas.microsoft.com/office/word/2018/wordml/cex" xmlns:w16cid="http://schemas.microsoft.com/office/word/2016/wordml/cid" xmlns:w16="http://schemas.microsoft.com/office/word/2018/wordml" xmlns:w16du="http://schemas.microsoft.com/office/word/2023/wordml/word16du" xmlns:w16sdtdh="http://schemas.microsoft.com/office/word/2020/wordml/sdtdatahash" xmlns:w16sdtfl="http://schemas.microsoft.com/office/word/2024/wordml/sdtformatlock" xmlns:w16sdtn="http://schemas.microsoft.com/office/word/2018/wordml/sdtn" xmlns:w16se="http://schemas.microsoft.com/office/word/2015/wordml/symex" xmlns:wpg="http://schemas.microsoft.com/office/word/2010/wordprocessingGroup" xmlns:wpi="http://schemas.microsoft.com/office/word/2010/wordprocessingInk" xmlns:wne="http://schemas.microsoft.com/office/word/2006/wordml" xmlns:wps="http://schemas.microsoft.com/office/word/2010/wordprocessingShape"
    /// </summary>
    public static NamespaceDeclarations Default
    {
        get
        {
            var standardDeclarations =
                StandardDeclarations.WmlNamespaceDeclarations.Cast<XAttribute>().ToList();
            // The last standard declaration is taken to be the mc:Ignorable attribute and the rest
            // to be xmlns declarations, so adding an entry after it would break the split.
            return From(standardDeclarations.Take(standardDeclarations.Count - 1), standardDeclarations.Last());
        }
    }

    private static NamespaceDeclarations From(IEnumerable<IReadOnlyXAttribute> declarations, IReadOnlyXAttribute? mcIgnorable)
    {
        var nsDeclarations = declarations.
            Select(a => new NamespaceDeclaration((XNamespace)a.Value, a.Name.LocalName)).
            ToList();

        // We need to make a dictionary that won't throw an exception if there are two declarations for the same prefix.
        var dict = nsDeclarations.ToDictionaryIgnoringDoubles(d => d.Prefix, d => d.Namespace);
        var ignoredNamespaces =
            mcIgnorable == null
                ? new List<XNamespace>()
                : mcIgnorable.Value.Split(' ').Where(s => !string.IsNullOrEmpty(s)).Select(p =>
                    dict.GetValueOrDefault(p)).
                    WhereNotNull().
                    ToList();

        return new NamespaceDeclarations
        {
            Declarations = nsDeclarations,
            IgnoredNamespaces = ignoredNamespaces
        };
    }

    /// <summary>
    /// Converts the namespace declarations back into an XAttribute enumerable which can be added to an XElement.
    /// </summary>
    /// <returns></returns>
    public IEnumerable<XAttribute> ToXAttributes()
    {
        foreach (var declaration in Declarations)
        {
            yield return declaration.ToXAttribute();
        }

        // No mc:Ignorable attribute is written when the list is empty, so reading then writing an
        // element with an empty mc:Ignorable drops it.
        if (!IgnoredNamespaces.Any())
        {
            yield break;
        }
        // If we used ToDictionary here, we'd get an exception if there are two NamespaceDeclarations
        // for the same URI. Instead, such doubles are quietly ignored.
        var dict = Declarations.ToDictionaryIgnoringDoubles(d => d.Namespace, d => d.Prefix);

        // An ignored namespace with no matching declaration is omitted from the output, keeping
        // every written prefix resolvable against the declarations emitted above.
        var mcIgnoreValue = string.Join(" ", IgnoredNamespaces.Select(ns => dict.GetValueOrDefault(ns)).WhereNotNull());
        yield return new XAttribute(XNames.MC.Ignorable, mcIgnoreValue);
    }
}
