/*
 * Produces a canonical copy of an element tree, so that elements differing only in listed id
 * attributes, schema-location hints, namespace declarations, comments, processing instructions or
 * attribute order give the same result. NormaliseElement rebuilds each element recursively with
 * filtered, sorted attributes. GetNormalizedXml serialises that copy to a string for direct
 * comparison.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

#nullable disable

namespace Lornetec.Docx.Compare.Utils
{
    internal static class ElementNormaliser
    {
        private static class DrNames
        {
            private static readonly XNamespace nsDr = "http://www.w3.org/2001/XMLSchema-instance";

            public static readonly XName schemaLocation = nsDr + "schemaLocation";

            public static readonly XName noNamespaceSchemaLocation = nsDr + "noNamespaceSchemaLocation";
        }

        /// <summary>
        /// These names are dropped from every normalised element; for example, a w:p carrying
        /// w:rsidR and w14:paraId keeps neither.
        /// </summary>
        private static readonly HashSet<XName> skipAttributes = [
            XNames.W.rsid,
            XNames.W.rsidDel,
            XNames.W.rsidR,
            XNames.W.rsidP,
            XNames.W.rsids,
            XNames.W.rsidRoot,
            XNames.W.rsidSect,
            XNames.W.rsidTr,
            XNames.W.rsidRDefault,
            XNames.W.rsidRPr,
            XNames.W14.paraId,
            XNames.W14.textId,
            DR.uuid
        ];
        
        public static XElement NormaliseElement(IReadOnlyXElement element)
        {
            return new XElement(element.Name,
                NormaliseAttributes(element),
                element.Nodes().Select(NormaliseNode));
        }
        
        public static string GetNormalizedXml(IReadOnlyXElement element)
        {
            XElement normalised = NormaliseElement(element);
            using var memoryStream = new MemoryStream();
            normalised.Save(memoryStream);
            return Encoding.UTF8.GetString(memoryStream.ToArray());
        }
        
        /// <summary>
        /// Sorting by namespace URI, then local name, makes source order irrelevant: attributes
        /// written b then a give the same output as a then b. Any attribute in DR.uuid's namespace
        /// is dropped, not only uuid itself.
        /// </summary>
        private static IEnumerable<IReadOnlyXAttribute> NormaliseAttributes(IReadOnlyXElement element)
        {
            return element.Attributes()
                .Where(a =>
                    !a.IsNamespaceDeclaration
                    && a.Name.Namespace != DR.uuid.Namespace
                    && !a.Name.IsAnyOf(skipAttributes)
                    && a.Name != DrNames.schemaLocation // skip any schema attribute
                    && a.Name != DrNames.noNamespaceSchemaLocation
                    && a.Name != DR.uuid)
                .OrderBy(a => a.Name.NamespaceName)
                .ThenBy(a => a.Name.LocalName);
        }
        
        /// <summary>
        /// Comments and processing instructions become null, which the XElement constructor skips,
        /// so they vanish from the copy; other non-element nodes such as text pass through
        /// unchanged.
        /// </summary>
        private static XNode NormaliseNode(IReadOnlyXNode node)
        {
            if (node is XComment or XProcessingInstruction)
            {
                return null;
            }

            if (node is XElement xElement)
            {
                return NormaliseElement(xElement);
            }

            return (XNode)node;
        }
    }
}
