// Stand-in for Aspose.Words (package not served): floating line shapes, written as VML (w:pict/v:line).
using System.Drawing;
using System.Globalization;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words.Drawing
{
    public enum ShapeType
    {
        Line = 20,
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

        internal override OpenXmlElement ToXml()
        {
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
    }
}
