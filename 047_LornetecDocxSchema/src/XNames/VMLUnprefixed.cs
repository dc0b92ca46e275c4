/*
 * Lists VML attribute names that have no namespace, such as alt, id, style and fillcolor, each
 * made directly from its string.
 */
namespace Lornetec.Docx.Schema.XNames
{
    using Lornetec.Xml;

    public static class VMLUnprefixed
    {
        public static readonly XName alt = "alt";
        public static readonly XName id = "id";
        public static readonly XName name = "name";
        public static readonly XName type = "type";
        public static readonly XName style = "style";
        public static readonly XName ShapeID = "ShapeID";
        public static readonly XName fillcolor = "fillcolor";
    }
}
