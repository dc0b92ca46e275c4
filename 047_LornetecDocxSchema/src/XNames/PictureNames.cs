/*
 * Gathers names in the DrawingML picture namespace: element names for a picture and its parts,
 * plus two complex type references built from the same namespace.
 */
namespace Lornetec.Docx.Schema.XNames
{
    using Lornetec.Xml;

    public static class PIC
    {
        private static readonly XNamespace PictureNamespace = @"http://schemas.openxmlformats.org/drawingml/2006/picture";
        public static readonly XName blipFill = PictureNamespace + "blipFill";
        public static readonly XName cNvPicPr = PictureNamespace + "cNvPicPr";
        public static readonly XName cNvPr = PictureNamespace + "cNvPr";
        public static readonly XName nvPicPr = PictureNamespace + "nvPicPr";
        public static readonly XName pic = PictureNamespace + "pic";
        public static readonly XName spPr = PictureNamespace + "spPr";
        /// <summary>
        /// These are written in the same namespace-plus-local-name form as the element names above,
        /// but are stored as ComplexTypeReference rather than XName.
        /// </summary>
        public static readonly ComplexTypeReference CT_PictureNonVisual = PictureNamespace + "CT_PictureNonVisual";
        public static readonly ComplexTypeReference CT_Picture = PictureNamespace + "CT_Picture";
    }
}
