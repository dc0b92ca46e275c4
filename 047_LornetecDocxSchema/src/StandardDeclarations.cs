/*
 * Holds a fixed set of namespace-declaration attributes for the root of a WordprocessingML part,
 * followed by a markup-compatibility ignorable list, and hands out a new set on each request. The
 * static array is built once, when the class is first used. The property then builds a new
 * attribute from each stored one and returns them in a new array typed as object, so they can be
 * passed as element content.
 */
using System.Linq;
using Lornetec.Xml;

namespace Lornetec.Docx.Schema
{
    /// <summary>
    /// There is no setup step; the only state is the read-only array below.
    /// </summary>
    public static class StandardDeclarations
    {
        /// <summary>
        /// Entries are returned in this order. Each prefix is declared once here, because one
        /// element cannot carry two declarations of the same prefix. The last entry's value is a
        /// space-separated list of prefixes. Under Markup Compatibility, each prefix in that list
        /// must be declared in scope. A declaration here therefore stays paired with any mention of
        /// its prefix in that list.
        /// </summary>
        private static readonly XAttribute[] Declarations =
        {
            new XAttribute(XNamespace.Xmlns + "wpc",
                "http://schemas.microsoft.com/office/word/2010/wordprocessingCanvas"),
            new XAttribute(XNamespace.Xmlns + "cx",
                "http://schemas.microsoft.com/office/drawing/2014/chartex"),
            new XAttribute(XNamespace.Xmlns + "cx1",
                "http://schemas.microsoft.com/office/drawing/2015/9/8/chartex"),
            new XAttribute(XNamespace.Xmlns + "cx2",
                "http://schemas.microsoft.com/office/drawing/2015/10/21/chartex"),
            new XAttribute(XNamespace.Xmlns + "cx3",
                "http://schemas.microsoft.com/office/drawing/2016/5/9/chartex"),
            new XAttribute(XNamespace.Xmlns + "cx4",
                "http://schemas.microsoft.com/office/drawing/2016/5/10/chartex"),
            new XAttribute(XNamespace.Xmlns + "cx5",
                "http://schemas.microsoft.com/office/drawing/2016/5/11/chartex"),
            new XAttribute(XNamespace.Xmlns + "cx6",
                "http://schemas.microsoft.com/office/drawing/2016/5/12/chartex"),
            new XAttribute(XNamespace.Xmlns + "cx7",
                "http://schemas.microsoft.com/office/drawing/2016/5/13/chartex"),
            new XAttribute(XNamespace.Xmlns + "cx8",
                "http://schemas.microsoft.com/office/drawing/2016/5/14/chartex"),
            new XAttribute(XNamespace.Xmlns + "mc",
                "http://schemas.openxmlformats.org/markup-compatibility/2006"),
            new XAttribute(XNamespace.Xmlns + "aink",
                "http://schemas.microsoft.com/office/drawing/2016/ink"),
            new XAttribute(XNamespace.Xmlns + "am3d",
                "http://schemas.microsoft.com/office/drawing/2017/model3d"),
            new XAttribute(XNamespace.Xmlns + "o",
                "urn:schemas-microsoft-com:office:office"),
            new XAttribute(XNamespace.Xmlns + "oel",
                "http://schemas.microsoft.com/office/2019/extlst"),
            new XAttribute(XNamespace.Xmlns + "r",
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships"),
            new XAttribute(XNamespace.Xmlns + "m",
                "http://schemas.openxmlformats.org/officeDocument/2006/math"),
            new XAttribute(XNamespace.Xmlns + "v",
                "urn:schemas-microsoft-com:vml"),
            new XAttribute(XNamespace.Xmlns + "wp14",
                "http://schemas.microsoft.com/office/word/2010/wordprocessingDrawing"),
            new XAttribute(XNamespace.Xmlns + "wp",
                "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing"),
            new XAttribute(XNamespace.Xmlns + "w10",
                "urn:schemas-microsoft-com:office:word"),
            new XAttribute(XNamespace.Xmlns + "w",
                "http://schemas.openxmlformats.org/wordprocessingml/2006/main"),
            new XAttribute(XNamespace.Xmlns + "w14",
                "http://schemas.microsoft.com/office/word/2010/wordml"),
            new XAttribute(XNamespace.Xmlns + "w15",
                "http://schemas.microsoft.com/office/word/2012/wordml"),
            new XAttribute(XNamespace.Xmlns + "w16cex",
                "http://schemas.microsoft.com/office/word/2018/wordml/cex"),
            new XAttribute(XNamespace.Xmlns + "w16cid",
                "http://schemas.microsoft.com/office/word/2016/wordml/cid"),
            new XAttribute(XNamespace.Xmlns + "w16",
                "http://schemas.microsoft.com/office/word/2018/wordml"),
            new XAttribute(XNamespace.Xmlns + "w16sdtdh",
                "http://schemas.microsoft.com/office/word/2020/wordml/sdtdatahash"),
            new XAttribute(XNamespace.Xmlns + "w16se",
                "http://schemas.microsoft.com/office/word/2015/wordml/symex"),
            new XAttribute(XNamespace.Xmlns + "wpg",
                "http://schemas.microsoft.com/office/word/2010/wordprocessingGroup"),
            new XAttribute(XNamespace.Xmlns + "wpi",
                "http://schemas.microsoft.com/office/word/2010/wordprocessingInk"),
            new XAttribute(XNamespace.Xmlns + "wne",
                "http://schemas.microsoft.com/office/word/2006/wordml"),
            new XAttribute(XNamespace.Xmlns + "wps",
                "http://schemas.microsoft.com/office/word/2010/wordprocessingShape"),
            DR.GetDeclaration(),
            new XAttribute(XNames.MC.Ignorable, "w14 w15 w16se w16cid w16 w16cex w16sdtdh wp14 dr"),
        };

        /// <summary>
        /// Typing the result as object[] lets it be passed as element content alongside other
        /// objects, for example name content together with child elements.
        /// </summary>
        public static object[] WmlNamespaceDeclarations {
            get {
                // A new attribute is built from each stored one on every read, so the static
                // instances are never returned. Attaching the returned attributes to an element
                // therefore leaves later reads unchanged.
                var declarations = Declarations.Select(a => new XAttribute(a)).ToArray();
                return declarations;
            }
        }
    }
}
