/*
 * Models a header part as a container of block content, plus the namespace declarations for its
 * root, and writes it as a single w:hdr element.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content;

/// <summary>
/// Top-level part: headerN.xml
/// </summary>
public partial class Header : DocxContentContainer
{
    private readonly NamespaceDeclarations namespaceDeclarations;

    protected Header(NamespaceDeclarations namespaceDeclarations)
    {
        this.namespaceDeclarations = namespaceDeclarations;
    }

    public Header(IEnumerable<IBlockContent> content, NamespaceDeclarations declarations)
        : this(declarations)
    {
        Add(content);
    }

    public IEnumerable<IBlockContent> Content => Elements().Cast<IBlockContent>();
    public NamespaceDeclarations NamespaceDeclarations => namespaceDeclarations;

    /// <summary>
    /// The new header adds the current children again through the public constructor and keeps
    /// these namespace declarations.
    /// </summary>
    public override DocxContent Clone() =>
        new Header(Content, NamespaceDeclarations);

    /// <summary>
    /// Goes through the parameterless Header constructor, not the one that takes declarations, so
    /// the copy's NamespaceDeclarations are whatever that constructor sets.
    /// </summary>
    public override DocxContentContainer CloneWithoutChildren() =>
        new Header();

    /// <summary>
    /// Yields exactly one w:hdr element; the declarations become root attributes and each child
    /// contributes its own ToXElement output.
    /// </summary>
    public override IEnumerable<XElement> ToXElement(IModelPartContext part)
    {
        yield return new XElement(
            XNames.W.hdr,
            NamespaceDeclarations.ToXAttributes().ToArray(),
            Elements()
                .Select(e => e.ToXElement(part))
                .ToArray()
        );
    }
}
