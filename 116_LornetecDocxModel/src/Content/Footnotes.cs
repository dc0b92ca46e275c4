/*
 * Models the footnotes part as a container of Footnote children, plus the namespace declarations
 * to write on its root element. The constructors add the given footnotes as children, and Content
 * reads them back by casting. ToXElement writes a single w:footnotes element whose attributes come
 * from the declarations and whose content comes from each child's own ToXElement output.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using IOPath = System.IO.Path;

namespace Lornetec.Docx.Model.Content;

/// <summary>
/// Top-level part: footnotes.xml.
/// </summary>
public class Footnotes : DocxContentContainer
{
    private readonly NamespaceDeclarations namespaceDeclarations;

    protected Footnotes(NamespaceDeclarations namespaceDeclarations)
    {
        this.namespaceDeclarations = namespaceDeclarations;
    }

    /// <summary>
    /// An empty footnotes part root that declares the default WordprocessingML namespaces, for a part that is
    /// missing or parses to nothing.
    /// </summary>
    public Footnotes()
        : this(System.Array.Empty<Footnote>(), NamespaceDeclarations.Default)
    {
    }

    public Footnotes(IEnumerable<Footnote> content, NamespaceDeclarations declarations)
        : this(declarations)
    {
        Add(content);
    }

    /// <summary>
    /// Cast is lazy, so a child that is not a Footnote throws InvalidCastException only when
    /// Content is enumerated.
    /// </summary>
    public IEnumerable<Footnote> Content => Elements().Cast<Footnote>();

    public NamespaceDeclarations NamespaceDeclarations => namespaceDeclarations;

    public override DocxContent Clone() => new Footnotes(Content, NamespaceDeclarations);

    /// <summary>
    /// Keeps the same namespace declarations but starts with no footnotes.
    /// </summary>
    public override DocxContentContainer CloneWithoutChildren() =>
        new Footnotes([], NamespaceDeclarations);

    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        yield return new XElement(
            XNames.W.footnotes,
            NamespaceDeclarations.ToXAttributes().ToArray(),
            Elements()
                .Select(e => e.ToXElement(part))
                .ToArray()
        );
    }
}
