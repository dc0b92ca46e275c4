/*
 * Holds the qualified names of a second namespace and its prefix declaration, in the same pattern
 * as W15. The namespace field comes first, then each name joins it to a local name.
 */
using System.Runtime.CompilerServices;
using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames
{
    public static class W16cex
    {
        private static readonly XNamespace XmlNamespaceName =
            "http://schemas.microsoft.com/office/word/2018/wordml/cex";
            
        public static readonly XName commentExtensible = XmlNamespaceName + "commentExtensible";
        public static readonly XName commentsExtensible = XmlNamespaceName + "commentsExtensible";
        public static readonly XName durableId = XmlNamespaceName + "durableId";
        public static readonly XName dateUtc = XmlNamespaceName + "dateUtc";
        public static readonly XName intelligentPlaceholder = XmlNamespaceName + "intelligentPlaceholder";

        /// <summary>
        /// Binds the w16cex prefix and returns a fresh attribute on each call.
        /// </summary>
        public static XAttribute GetDeclaration() => new(XNamespace.Xmlns + "w16cex", XmlNamespaceName.NamespaceName);
    }
}
