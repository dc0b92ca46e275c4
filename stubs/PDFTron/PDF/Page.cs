// Stand-in for PDFTron's pdftron.PDF.Page and Annot (package not served): only the members the
// parts call. A page is a PdfPig page plus this document's in-memory changes (rotation,
// rewritten content, flattened annotations).
using pdftron.SDF;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Annotations;

namespace pdftron.PDF
{
    public class Page
    {
        public enum Rotate
        {
            e_0,
            e_90,
            e_180,
            e_270,
        }

        private readonly UglyToad.PdfPig.Content.Page m_page;
        private Rotate? m_rotation;
        private List<Element> m_content;
        private List<Annot> m_annots;
        private Obj m_sdf;

        internal Page(PdfDocument document, int number)
        {
            Document = document;
            Number = number;
            m_page = document.GetPage(number);
        }

        internal PdfDocument Document { get; }

        internal int Number { get; }

        internal List<Element> Content
        {
            get => m_content ??= Element.Read(m_page);
            set => m_content = value;
        }

        public double GetPageWidth() => m_page.Width;

        public double GetPageHeight() => m_page.Height;

        public Rotate GetRotation() => m_rotation ?? (Rotate)((m_page.Rotation.Value / 90 % 4 + 4) % 4);

        /// <summary>
        /// The angle is kept in memory only, so GetSDFObj still shows the page's original Rotate
        /// entry and PDFDoc.Save does not write it, whereas PDFTron stores it in the page's Rotate
        /// entry.
        /// </summary>
        public void SetRotation(Rotate angle)
        {
            m_rotation = angle;
        }

        public Obj GetSDFObj() => m_sdf ??= new Obj(m_page.Dictionary, token => SDFDoc.Resolve(Document, token));

        private List<Annot> Annots => m_annots ??= m_page.GetAnnotations().Select(a => new Annot(a)).ToList();

        public int GetNumAnnots() => Annots.Count;

        public Annot GetAnnot(int index) => Annots[index];

        internal void RemoveAnnot(Annot annot)
        {
            Annots.Remove(annot);
        }
    }

    public class Annot
    {
        public enum Type
        {
            e_Text,
            e_Link,
            e_FreeText,
            e_Line,
            e_Square,
            e_Circle,
            e_Polygon,
            e_Polyline,
            e_Highlight,
            e_Underline,
            e_Squiggly,
            e_StrikeOut,
            e_Stamp,
            e_Caret,
            e_Ink,
            e_Popup,
            e_FileAttachment,
            e_Sound,
            e_Movie,
            e_Widget,
            e_Screen,
            e_PrinterMark,
            e_TrapNet,
            e_Watermark,
            e_3D,
            e_Redact,
            e_Projection,
            e_RichMedia,
            e_Unknown,
        }

        private readonly Annotation m_annotation;

        internal Annot(Annotation annotation)
        {
            m_annotation = annotation;
        }

        /// <summary>
        /// Redaction, projection and rich-media annotations, and any other type not listed, come
        /// out as e_Unknown here, because no arm yields e_Redact, e_Projection or e_RichMedia,
        /// while PDFTron reports those types.
        /// </summary>
        public new Type GetType() => m_annotation.Type switch
        {
            AnnotationType.Text => Type.e_Text,
            AnnotationType.Link => Type.e_Link,
            AnnotationType.FreeText => Type.e_FreeText,
            AnnotationType.Line => Type.e_Line,
            AnnotationType.Square => Type.e_Square,
            AnnotationType.Circle => Type.e_Circle,
            AnnotationType.Polygon => Type.e_Polygon,
            AnnotationType.PolyLine => Type.e_Polyline,
            AnnotationType.Highlight => Type.e_Highlight,
            AnnotationType.Underline => Type.e_Underline,
            AnnotationType.Squiggly => Type.e_Squiggly,
            AnnotationType.StrikeOut => Type.e_StrikeOut,
            AnnotationType.Stamp => Type.e_Stamp,
            AnnotationType.Caret => Type.e_Caret,
            AnnotationType.Ink => Type.e_Ink,
            AnnotationType.Popup => Type.e_Popup,
            AnnotationType.FileAttachment => Type.e_FileAttachment,
            AnnotationType.Sound => Type.e_Sound,
            AnnotationType.Movie => Type.e_Movie,
            AnnotationType.Widget => Type.e_Widget,
            AnnotationType.Screen => Type.e_Screen,
            AnnotationType.PrinterMark => Type.e_PrinterMark,
            AnnotationType.TrapNet => Type.e_TrapNet,
            AnnotationType.Watermark => Type.e_Watermark,
            AnnotationType.Artwork3D => Type.e_3D,
            _ => Type.e_Unknown,
        };

        /// <summary>
        /// Merges the annotation's appearance into the page and removes the annotation. The
        /// stand-in draws no appearances (they carry no text for Convert.ToWord), so only the
        /// removal shows.
        /// </summary>
        public void Flatten(Page page)
        {
            page.RemoveAnnot(this);
        }
    }
}
