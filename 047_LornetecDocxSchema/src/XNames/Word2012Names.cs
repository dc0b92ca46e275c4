/*
 * Holds fixed qualified XML names from one namespace, built once when the class is first used, so
 * callers never repeat the namespace string. Element and attribute names are XName values. The CT_
 * entries are ComplexTypeReference values built the same way from type names. GetDeclaration gives
 * the matching prefix binding for a root element.
 */
using System.Runtime.CompilerServices;
using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames
{
    public static class W15
    {
        /// <summary>
        /// Must stay above every field that uses it. Static initializers run in textual order, so a
        /// field declared earlier would read this one before it is set.
        /// </summary>
        private static readonly XNamespace XmlNamespaceName = "http://schemas.microsoft.com/office/word/2012/wordml";

        /// <summary>
        /// Each name joins the namespace to a local name with the + operator. The local name
        /// matches the field name exactly, casing included, so renaming one means changing both.
        /// </summary>
        public static readonly XName color = XmlNamespaceName + "color";
        public static readonly XName dataBinding = XmlNamespaceName + "dataBinding";
        public static readonly XName appearance = XmlNamespaceName + "appearance";
        public static readonly XName commentEx = XmlNamespaceName + "commentEx";
        public static readonly XName commentsEx = XmlNamespaceName + "commentsEx";
        public static readonly XName done = XmlNamespaceName + "done";
        public static readonly XName paraId = XmlNamespaceName + "paraId";
        public static readonly XName paraIdParent = XmlNamespaceName + "paraIdParent";
        public static readonly XName author = XmlNamespaceName + "author";
        public static readonly XName person = XmlNamespaceName + "person";
        public static readonly XName presenceInfo = XmlNamespaceName + "presenceInfo";
        public static readonly XName people = XmlNamespaceName + "people";
        public static readonly XName sectionTitle = XmlNamespaceName + "sectionTitle";
        public static readonly XName doNotAllowInsertDeleteSection = XmlNamespaceName + "doNotAllowInsertDeleteSection";
        public static readonly XName repeatingSection = XmlNamespaceName + "repeatingSection";
        public static readonly XName repeatingSectionItem = XmlNamespaceName + "repeatingSectionItem";
        public static readonly XName restartNumberingAfterBreak = XmlNamespaceName + "restartNumberingAfterBreak";
        public static readonly XName chartTrackingRefBased = XmlNamespaceName + "chartTrackingRefBased";
        public static readonly XName collapsed = XmlNamespaceName + "collapsed";
        public static readonly XName docId = XmlNamespaceName + "docId";
        public static readonly XName footnoteColumns = XmlNamespaceName + "footnoteColumns";
        public static readonly XName webExtensionLinked = XmlNamespaceName + "webExtensionLinked";
        public static readonly XName webExtensionCreated = XmlNamespaceName + "webExtensionCreated";

        /// <summary>
        /// Built with the same + on the namespace, but the results are held as ComplexTypeReference
        /// rather than XName.
        /// </summary>
        public static readonly ComplexTypeReference CT_SdtAppearance = XmlNamespaceName + "CT_SdtAppearance";
        public static readonly ComplexTypeReference CT_CommentsEx = XmlNamespaceName + "CT_CommentsEx";
        public static readonly ComplexTypeReference CT_CommentEx = XmlNamespaceName + "CT_CommentEx";
        public static readonly ComplexTypeReference CT_People = XmlNamespaceName + "CT_People";
        public static readonly ComplexTypeReference CT_PresenceInfo = XmlNamespaceName + "CT_PresenceInfo";
        public static readonly ComplexTypeReference CT_Person = XmlNamespaceName + "CT_Person";
        public static readonly ComplexTypeReference CT_SdtRepeatedSection = XmlNamespaceName + "CT_SdtRepeatedSection";
        public static readonly ComplexTypeReference CT_Guid = XmlNamespaceName + "CT_Guid";

        /// <summary>
        /// Returns a new attribute on each call, named xmlns:w15 with the namespace string as its
        /// value. On an element, it binds the w15 prefix for that element and its descendants.
        /// </summary>
        public static XAttribute GetDeclaration() => new(XNamespace.Xmlns + "w15", XmlNamespaceName.NamespaceName);
    }
}
