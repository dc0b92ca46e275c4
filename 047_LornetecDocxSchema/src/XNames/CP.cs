/*
 * Defines fixed XML names in the package core-properties namespace, each joining NS with a local
 * name spelled like its field.
 */
using Lornetec.Xml;
namespace Lornetec.Docx.Schema.XNames
{
    public static class CP
    {
        static readonly XNamespace NS = (XNamespace)"http://schemas.openxmlformats.org/package/2006/metadata/core-properties";
        
        public static readonly XName category      = NS + "category";
        public static readonly XName contentStatus = NS + "contentStatus";
        public static readonly XName keywords      = NS + "keywords";
        public static readonly XName lastModifiedBy= NS + "lastModifiedBy";
        public static readonly XName lastPrinted   = NS + "lastPrinted";
        public static readonly XName revision      = NS + "revision";
        public static readonly XName version       = NS + "version";

        /// <summary>
        /// Cast to ComplexTypeReference rather than kept as an XName, so it fits where a complex
        /// type reference is required.
        /// </summary>
        public static readonly ComplexTypeReference CT_CoreProperties = (ComplexTypeReference)(NS + "CT_CoreProperties");
    }
}
