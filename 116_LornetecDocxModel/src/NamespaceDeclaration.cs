/*
 * Turns a namespace-prefix pair into an xmlns attribute binding that prefix.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Model;

public sealed record NamespaceDeclaration(XNamespace Namespace, string Prefix)
{
    public XAttribute ToXAttribute()
    {
        return new XAttribute(XNamespace.Xmlns + Prefix, Namespace);
    }
}
