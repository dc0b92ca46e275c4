using System.Text;
using System.Xml;

namespace Lornetec.Xml;

/// <summary>
/// Writes trees to an <see cref="XmlWriter"/>, choosing prefixes from the namespace declarations
/// in scope (including those on ancestors of the element being written).
/// </summary>
internal static class XmlTreeWriter
{
    public static XmlWriterSettings Settings(SaveOptions options, Encoding? encoding)
    {
        var settings = new XmlWriterSettings
        {
            Indent = (options & SaveOptions.DisableFormatting) == 0,
            NamespaceHandling = (options & SaveOptions.OmitDuplicateNamespaces) != 0
                ? NamespaceHandling.OmitDuplicates
                : NamespaceHandling.Default,
        };
        if (encoding != null) settings.Encoding = encoding;
        return settings;
    }

    public static void WriteElement(XmlWriter writer, XElement element)
    {
        WriteStart(writer, element);
        for (var n = element.FirstNode; n != null; n = n.NextNode) n.WriteTo(writer);
        if (element.IsEmpty)
            writer.WriteEndElement();
        else
            writer.WriteFullEndElement();
    }

    private static void WriteStart(XmlWriter writer, XElement element)
    {
        var ns = element.Name.Namespace;
        string? prefix = ns == XNamespace.None ? string.Empty : element.GetPrefixOfNamespaceCore(ns, allowDefault: true);
        writer.WriteStartElement(prefix, element.Name.LocalName, ns.NamespaceName);
        foreach (var a in element._attributes)
        {
            var ans = a.Name.Namespace;
            if (a.IsNamespaceDeclaration)
            {
                if (ans == XNamespace.None)
                    writer.WriteAttributeString("xmlns", string.Empty, XNamespace.XmlnsUri, a.Value);
                else
                    writer.WriteAttributeString("xmlns", a.Name.LocalName, XNamespace.XmlnsUri, a.Value);
                continue;
            }
            if (ans == XNamespace.None)
            {
                writer.WriteAttributeString(a.Name.LocalName, a.Value);
                continue;
            }
            // Attributes never take the default namespace, so only a real prefix is used; without
            // one the writer makes one up.
            writer.WriteAttributeString(element.GetPrefixOfNamespaceCore(ans, allowDefault: false), a.Name.LocalName, ans.NamespaceName, a.Value);
        }
    }
}
