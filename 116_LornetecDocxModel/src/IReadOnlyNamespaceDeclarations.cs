/*
 * Read-only lists of a part's namespace declarations and its ignored namespaces.
 */
using System.Collections.Generic;
using Lornetec.Xml;

namespace Lornetec.Docx.Model
{
    public interface IReadOnlyNamespaceDeclarations
    {
        IReadOnlyList<NamespaceDeclaration> Declarations { get; }

        IReadOnlyList<XNamespace> IgnoredNamespaces { get; }
    }
}
