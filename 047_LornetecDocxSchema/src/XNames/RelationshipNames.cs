/*
 * Defines names in the office document relationships namespace: relationship-id attributes such as
 * embed, link and id, two complex type references, and the package Relationship element. The
 * nested class keeps the attribute names that have no namespace apart from the namespaced ones
 * with similar spellings.
 */
namespace Lornetec.Docx.Schema.XNames
{
    using Lornetec.Xml;

    public static class R
    {
        private static readonly XNamespace RelationshipsNamespace
            = @"http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        /// <summary>
        /// This second namespace lets Relationship name the element used in package relationship
        /// parts, which is not in the office document relationships namespace.
        /// </summary>
        private static readonly XNamespace PackageRelationshipsNamespace
            = @"http://schemas.openxmlformats.org/package/2006/relationships";
        public static readonly XName blip = RelationshipsNamespace + "blip";
        public static readonly XName bottomLeft = RelationshipsNamespace + "bottomLeft";
        public static readonly XName bottomRight = RelationshipsNamespace + "bottomRight";
        public static readonly XName cs = RelationshipsNamespace + "cs";
        public static readonly XName dm = RelationshipsNamespace + "dm";
        public static readonly XName embed = RelationshipsNamespace + "embed";
        public static readonly XName href = RelationshipsNamespace + "href";
        public static readonly XName id = RelationshipsNamespace + "id";
        public static readonly XName link = RelationshipsNamespace + "link";
        public static readonly XName lo = RelationshipsNamespace + "lo";
        public static readonly XName pict = RelationshipsNamespace + "pict";
        public static readonly XName qs = RelationshipsNamespace + "qs";
        public static readonly XName topLeft = RelationshipsNamespace + "topLeft";
        public static readonly XName topRight = RelationshipsNamespace + "topRight";
        /// <summary>
        /// Built from the same namespace string and local name as PR.Relationship.
        /// </summary>
        public static readonly XName Relationship = PackageRelationshipsNamespace + "Relationship";
        public static readonly ComplexTypeReference CT_Relationships
            = RelationshipsNamespace + "CT_Relationships";
        public static readonly ComplexTypeReference CT_Relationship
            = RelationshipsNamespace + "CT_Relationship";

        /// <summary>
        /// These attribute names have no namespace; Id here differs from the namespaced id above
        /// both in case and in namespace.
        /// </summary>
        public static class Unprefixed
        {
            public static readonly XName Target = "Target";
            public static readonly XName Id = "Id";
            public static readonly XName Type = "Type";
        }
    }
}
