// Stand-in for PDFTron's pdftron.PDF.Element, GState and Font (package not served): only the
// members the parts call. Text elements are PdfPig's words (one per run of letters), images are
// PdfPig's images; PdfPig draws forms into the page, so no e_form elements are produced.
using UglyToad.PdfPig.Content;

namespace pdftron.PDF
{
    public class Element
    {
        public enum Type
        {
            e_null,
            e_path,
            e_text_begin,
            e_text,
            e_text_new_line,
            e_text_end,
            e_image,
            e_inline_image,
            e_shading,
            e_form,
            e_group_begin,
            e_group_end,
            e_marked_content_begin,
            e_marked_content_end,
            e_marked_content_point,
        }

        private readonly Type m_type;
        private readonly Rect m_bbox;
        private readonly string m_text;
        private readonly GState m_gstate;

        private Element(Type type, Rect bbox, string text, GState gstate)
        {
            m_type = type;
            m_bbox = bbox;
            m_text = text;
            m_gstate = gstate;
        }

        /// <summary>
        /// Words are added first and images after them, so the list does not follow content-stream
        /// order, and no path, text begin/end or marked-content elements appear in it, unlike
        /// PDFTron's ElementReader, which returns every element in the order the page's content
        /// draws it.
        /// </summary>
        internal static List<Element> Read(UglyToad.PdfPig.Content.Page page)
        {
            var elements = new List<Element>();
            foreach (Word word in page.GetWords())
            {
                var box = word.BoundingBox;
                var first = word.Letters[0];
                elements.Add(new Element(
                    Type.e_text,
                    new Rect(box.Left, box.Bottom, box.Right, box.Top),
                    word.Text,
                    new GState((GState.TextRenderingMode)(int)first.RenderingMode, new Font(first.FontName))));
            }

            foreach (IPdfImage image in page.GetImages())
            {
                var box = image.Bounds;
                elements.Add(new Element(
                    image.IsInlineImage ? Type.e_inline_image : Type.e_image,
                    new Rect(box.Left, box.Bottom, box.Right, box.Top),
                    null,
                    new GState(GState.TextRenderingMode.e_fill_text, null)));
            }

            return elements;
        }

        public new Type GetType() => m_type;

        public bool GetBBox(Rect result)
        {
            result.x1 = m_bbox.x1;
            result.y1 = m_bbox.y1;
            result.x2 = m_bbox.x2;
            result.y2 = m_bbox.y2;
            return true;
        }

        public GState GetGState() => m_gstate;

        public string GetTextString() => m_text ?? string.Empty;

        public int GetTextDataSize() => System.Text.Encoding.UTF8.GetByteCount(m_text ?? string.Empty);
    }

    public class GState
    {
        /// <summary>Same order as the PDF Tr operand (0-7).</summary>
        public enum TextRenderingMode
        {
            e_fill_text,
            e_stroke_text,
            e_fill_stroke_text,
            e_invisible_text,
            e_fill_clip_text,
            e_stroke_clip_text,
            e_fill_stroke_clip_text,
            e_clip_text,
        }

        private readonly TextRenderingMode m_mode;
        private readonly Font m_font;

        internal GState(TextRenderingMode mode, Font font)
        {
            m_mode = mode;
            m_font = font;
        }

        public TextRenderingMode GetTextRenderMode() => m_mode;

        public Font GetFont() => m_font;
    }

    public class Font
    {
        private readonly string m_name;

        internal Font(string name)
        {
            m_name = name;
        }

        public string GetName() => m_name;
    }
}
