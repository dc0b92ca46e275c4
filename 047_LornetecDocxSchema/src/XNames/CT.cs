/*
 * Defines the XML names used in a package content-types part.
 */
using Lornetec.Xml;
namespace Lornetec.Docx.Schema.XNames
{
    public static class CT
    {
        static readonly XNamespace NS = (XNamespace)"http://schemas.openxmlformats.org/package/2006/content-types";
        
        public static readonly XName Default   = NS + "Default";
        public static readonly XName Override  = NS + "Override";
        /// <summary>
        /// These three skip NS, so they have no namespace, as the attributes of Default and
        /// Override elements do.
        /// </summary>
        public static readonly XName PartName  = (XName)"PartName";
        public static readonly XName ContentType = (XName)"ContentType";
        public static readonly XName Extension  = (XName)"Extension";
    }
}
