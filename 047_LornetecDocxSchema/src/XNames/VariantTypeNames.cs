/*
 * Holds a name in the document-properties variant types namespace.
 */
namespace Lornetec.Docx.Schema.XNames
{
    using Lornetec.Xml;

    public static class VT
    {
        private static readonly XNamespace VariantTypesNamespace
            = @"http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes";
        public static readonly XName lpwstr = VariantTypesNamespace + "lpwstr";

        /// <summary>
        /// Builds an attribute named vt in the Xmlns namespace, with the variant types namespace
        /// URI as its value.
        /// </summary>
        public static XAttribute GetDeclaration()
            => new XAttribute(XNamespace.Xmlns + "vt", VariantTypesNamespace.NamespaceName);
    }
}
