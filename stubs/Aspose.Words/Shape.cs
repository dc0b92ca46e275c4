// Stand-in for Aspose.Words (package not served): floating line shapes, written as VML (w:pict/v:line), and inline pictures (DrawingML).
using System.Drawing;
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words.Drawing
{
    public enum ShapeType
    {
        Line = 20,
        Image = 75,
    }

    public enum WrapType
    {
        None,
        Inline,
        TopBottom,
        Square,
        Tight,
        Through,
    }

    public enum RelativeHorizontalPosition
    {
        Margin,
        Page,
        Column,
        Character,
        LeftMargin,
        RightMargin,
        InsideMargin,
        OutsideMargin,
    }

    public enum RelativeVerticalPosition
    {
        Margin,
        Page,
        Paragraph,
        Line,
        TopMargin,
        BottomMargin,
        InsideMargin,
        OutsideMargin,
    }

    public class Shape : LeafNode
    {
        /// <summary>
        /// Aspose accepts any DocumentBase, including a GlossaryDocument; the cast here throws
        /// InvalidCastException for anything but a Document.
        /// </summary>
        public Shape(DocumentBase doc, ShapeType shapeType) : base((Document)doc, new W.Run())
        {
            this.ShapeType = shapeType;
        }

        public override NodeType NodeType => NodeType.Shape;

        public ShapeType ShapeType { get; }

        /// <summary>Points.</summary>
        public double Width { get; set; }

        public double Height { get; set; }

        public double Left { get; set; }

        public double Top { get; set; }

        public RelativeHorizontalPosition RelativeHorizontalPosition { get; set; } = RelativeHorizontalPosition.Column;

        public RelativeVerticalPosition RelativeVerticalPosition { get; set; } = RelativeVerticalPosition.Paragraph;

        public Color StrokeColor { get; set; } = Color.Black;

        public double StrokeWeight { get; set; } = 0.75;

        public bool AllowOverlap { get; set; } = true;

        public WrapType WrapType { get; set; } = WrapType.None;

        public bool IsLayoutInCell { get; set; } = true;

        /// <summary>The relationship of the picture's image part (pictures only).</summary>
        private string? imageRelationshipId;

        /// <summary>An inline picture: the bytes go into an image part of the document's package.</summary>
        internal static Shape Picture(Document doc, byte[] imageBytes)
        {
            // Aspose inserts many image types, such as BMP, GIF, EMF and WMF; this stub reads only
            // PNG and JPEG headers, and any other bytes throw NotSupportedException from
            // ImageHeader.Read.
            var (width, height, dpiX, dpiY, png) = ImageHeader.Read(imageBytes);
            var main = doc.Package.MainDocumentPart!;
            var part = main.AddImagePart(png ? DocumentFormat.OpenXml.Packaging.ImagePartType.Png : DocumentFormat.OpenXml.Packaging.ImagePartType.Jpeg);
            using (var data = new MemoryStream(imageBytes)) part.FeedData(data);
            return new Shape(doc, ShapeType.Image)
            {
                imageRelationshipId = main.GetIdOfPart(part),
                Width = width * 72.0 / dpiX,
                Height = height * 72.0 / dpiY,
                WrapType = WrapType.Inline,
            };
        }

        internal override OpenXmlElement ToXml()
        {
            if (this.ShapeType == ShapeType.Image) return this.PictureXml();
            static string Pt(double v) => v.ToString("0.##", CultureInfo.InvariantCulture) + "pt";
            string horizontal = this.RelativeHorizontalPosition switch
            {
                RelativeHorizontalPosition.Page => "page",
                RelativeHorizontalPosition.Character => "char",
                RelativeHorizontalPosition.LeftMargin => "left-margin-area",
                RelativeHorizontalPosition.RightMargin => "right-margin-area",
                RelativeHorizontalPosition.InsideMargin => "inner-margin-area",
                RelativeHorizontalPosition.OutsideMargin => "outer-margin-area",
                RelativeHorizontalPosition.Column => "text",
                _ => "margin",
            };
            string vertical = this.RelativeVerticalPosition switch
            {
                RelativeVerticalPosition.Page => "page",
                RelativeVerticalPosition.Paragraph => "text",
                RelativeVerticalPosition.Line => "line",
                RelativeVerticalPosition.TopMargin => "top-margin-area",
                RelativeVerticalPosition.BottomMargin => "bottom-margin-area",
                _ => "margin",
            };
            string wrap = this.WrapType switch
            {
                WrapType.TopBottom => "topAndBottom",
                WrapType.Square => "square",
                WrapType.Tight => "tight",
                WrapType.Through => "through",
                _ => "none",
            };
            string xml =
                "<w:r xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:v=\"urn:schemas-microsoft-com:vml\" " +
                "xmlns:o=\"urn:schemas-microsoft-com:office:office\" xmlns:w10=\"urn:schemas-microsoft-com:office:word\"><w:pict>" +
                $"<v:line from=\"{Pt(this.Left)},{Pt(this.Top)}\" to=\"{Pt(this.Left + this.Width)},{Pt(this.Top + this.Height)}\" " +
                $"strokecolor=\"#{this.StrokeColor.R:X2}{this.StrokeColor.G:X2}{this.StrokeColor.B:X2}\" strokeweight=\"{Pt(this.StrokeWeight)}\" " +
                $"o:allowoverlap=\"{(this.AllowOverlap ? "t" : "f")}\" o:allowincell=\"{(this.IsLayoutInCell ? "t" : "f")}\" " +
                $"style=\"position:absolute;z-index:251659264;mso-position-horizontal-relative:{horizontal};mso-position-vertical-relative:{vertical}\">" +
                $"<w10:wrap type=\"{wrap}\"/></v:line></w:pict></w:r>";
            return new W.Run(xml);
        }

        private OpenXmlElement PictureXml()
        {
            long cx = (long)Math.Round(this.Width * 12700), cy = (long)Math.Round(this.Height * 12700);
            int id = Interlocked.Increment(ref pictureIds);
            string xml =
                "<w:r xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" " +
                "xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" " +
                "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" " +
                "xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\" " +
                "xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><w:drawing>" +
                $"<wp:inline distT=\"0\" distB=\"0\" distL=\"0\" distR=\"0\"><wp:extent cx=\"{cx}\" cy=\"{cy}\"/>" +
                $"<wp:docPr id=\"{id}\" name=\"Picture {id}\"/><a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">" +
                $"<pic:pic><pic:nvPicPr><pic:cNvPr id=\"0\" name=\"Picture {id}\"/><pic:cNvPicPr/></pic:nvPicPr>" +
                $"<pic:blipFill><a:blip r:embed=\"{this.imageRelationshipId}\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>" +
                $"<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"{cx}\" cy=\"{cy}\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr>" +
                "</pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing></w:r>";
            return new W.Run(xml);
        }

        private static int pictureIds = 1000;
    }

    /// <summary>Pixel size and resolution from a PNG (IHDR, pHYs) or JPEG (SOFn, JFIF density) header.</summary>
    internal static class ImageHeader
    {
        internal static (int Width, int Height, double DpiX, double DpiY, bool Png) Read(byte[] b)
        {
            static int Be32(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
            static int Be16(byte[] d, int i) => (d[i] << 8) | d[i + 1];

            if (b.Length > 24 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G')
            {
                int width = Be32(b, 16), height = Be32(b, 20);
                double dpiX = 96, dpiY = 96;
                for (int i = 8; i + 8 <= b.Length;)
                {
                    int length = Be32(b, i);
                    string type = System.Text.Encoding.ASCII.GetString(b, i + 4, 4);
                    // pHYs in pixels per metre (unit 1).
                    if (type == "pHYs" && i + 17 <= b.Length && b[i + 16] == 1)
                    {
                        dpiX = Be32(b, i + 8) * 0.0254;
                        dpiY = Be32(b, i + 12) * 0.0254;
                    }

                    if (type == "IDAT" || length < 0) break;
                    i += 12 + length;
                }

                return (width, height, dpiX > 0 ? dpiX : 96, dpiY > 0 ? dpiY : 96, true);
            }

            if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                double dpiX = 96, dpiY = 96;
                for (int i = 2; i + 9 < b.Length;)
                {
                    if (b[i] != 0xFF)
                    {
                        i++;
                        continue;
                    }

                    int marker = b[i + 1];
                    int length = Be16(b, i + 2);
                    // APP0 JFIF: density unit 1 = dots per inch, 2 = dots per centimetre.
                    if (marker == 0xE0 && i + 16 < b.Length && System.Text.Encoding.ASCII.GetString(b, i + 4, 4) == "JFIF" && b[i + 11] is 1 or 2)
                    {
                        double scale = b[i + 11] == 2 ? 2.54 : 1;
                        if (Be16(b, i + 12) > 0) dpiX = Be16(b, i + 12) * scale;
                        if (Be16(b, i + 14) > 0) dpiY = Be16(b, i + 14) * scale;
                    }

                    if (marker is >= 0xC0 and <= 0xCF and not 0xC4 and not 0xC8 and not 0xCC)
                        return (Be16(b, i + 7), Be16(b, i + 5), dpiX, dpiY, false);
                    i += 2 + length;
                }
            }

            throw new NotSupportedException("The Aspose.Words stand-in inserts PNG and JPEG pictures only.");
        }
    }
}
