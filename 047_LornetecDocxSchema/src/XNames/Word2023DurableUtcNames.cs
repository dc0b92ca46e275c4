/*
 * Holds one qualified name and its prefix declaration. Its dateUtc shares a local name with
 * W16cex.dateUtc but sits in another namespace, so the two are distinct names.
 */
using System.Runtime.CompilerServices;
using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames
{
    public static class W16du
    {
        private static readonly XNamespace XmlNamespaceName =
            "http://schemas.microsoft.com/office/word/2023/wordml/word16du";

        public static readonly XName dateUtc = XmlNamespaceName + "dateUtc";

        public static XAttribute GetDeclaration() => new(XNamespace.Xmlns + "w16du", XmlNamespaceName.NamespaceName);
    }
}
