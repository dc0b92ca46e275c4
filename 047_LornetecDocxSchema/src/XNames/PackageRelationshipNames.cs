/*
 * Holds the names for reading package relationship parts: the namespaced Relationship element and
 * its Type, Id and Target attributes, which carry no namespace.
 */
namespace Lornetec.Docx.Schema.XNames
{
    using Lornetec.Xml;

    public static class PR
    {
        private static readonly XNamespace PackageRelationshipsNamespace = @"http://schemas.openxmlformats.org/package/2006/relationships";
        public static readonly XName Relationship = PackageRelationshipsNamespace + "Relationship";
        public static readonly XName Type = "Type";
        public static readonly XName Id = "Id";
        public static readonly XName Target = "Target";
    }
}
