/*
 * Builds thin line shapes in the style's color that mark revised text, each 1.2 times the text
 * height. Lines without a box, or with relative positioning, sit in the left or right margin
 * according to the style's mark. Absolute positioning anchors them to the page, or to the
 * character from compatibility mode 15 up.
 */
using System.Drawing;
using Aspose.Words;
using Aspose.Words.Drawing;
using Lornetec.Docx.Common.Settings;

namespace Lornetec.Docx.Redline.RevisionLines
{
    internal class ShapeFactory
    {
        /// <summary>
        /// Distance in points from the margin the line is placed against; the page-relative path
        /// uses the same value as a literal 30.
        /// </summary>
        private const float MarginOffset = 30.0f;
        private const float DefaultLineHeight = 12.0f;

        private readonly Document _document;
        private readonly RedlineRevisedLineStyle _style;
        private readonly RelativeVerticalPosition _relativeVerticalPosition;
        private readonly int _documentCompatibilityMode;

        public ShapeFactory(
            Document document,
            RedlineRevisedLineStyle style,
            RelativeVerticalPosition relativeVerticalPosition,
            int documentCompatibilityMode)
        {
            _document = document;
            _style = style;
            _relativeVerticalPosition = relativeVerticalPosition;
            _documentCompatibilityMode = documentCompatibilityMode;
        }

        public Shape BuildWithoutBBox()
        {
            var line = GetSimpleLine(height: DefaultLineHeight);

            return SetRelativeToMargin(line);
        }

        public Shape BuildWithRelativePositioning(RectangleF rect)
        {
            var line = GetSimpleLine(height: rect.Height);

            return SetRelativeToMargin(line);
        }

        public Shape BuildWithAbsolutePositioning(RectangleF rect)
        {
            var line = GetSimpleLine(height: rect.Height);

            // Below mode 15 the line is placed on the page at the box's top; from 15 up it is
            // placed relative to the character and line.
            if (!UsesNewLayout) return SetRelativeToPage(line, rect);

            return SetRelativeToCharacter(line, rect);
        }

        private bool UsesNewLayout => _documentCompatibilityMode >= 15;

        private Shape GetSimpleLine(float height)
        {
            // The height gets 20 percent extra: a 10-point box gives a 12-point line, and the
            // default 12 gives 14.4.
            var line = new Shape(_document, ShapeType.Line)
            {
                Height = height * 1.2f,
                RelativeVerticalPosition = _relativeVerticalPosition,

                StrokeColor = _style.LineColor,
                StrokeWeight = 1.5,

                AllowOverlap = true,
                WrapType = WrapType.None,
            };

            return line;
        }

        private Shape SetRelativeToMargin(Shape line)
        {
            var lineInMarginVertical = _style.Mark == WordMarkupRevisedLineMark.Left;

            // A Left mark gives +30 from the left margin; any other mark gives -30 from the right
            // margin.
            line.Left = lineInMarginVertical ? MarginOffset : -MarginOffset;

            line.RelativeHorizontalPosition = lineInMarginVertical
                ? RelativeHorizontalPosition.LeftMargin
                : RelativeHorizontalPosition.RightMargin;

            return line;
        }

        private static Shape SetRelativeToCharacter(Shape line, RectangleF rect)
        {
            // Subtracting rect.Left offsets the line from the character's position: a box at left
            // 72 gives Left = -42.
            line.RelativeHorizontalPosition = RelativeHorizontalPosition.Character;
            line.RelativeVerticalPosition = RelativeVerticalPosition.Line;

            // We want to be an inset of 30pt from the left margin
            line.Left = MarginOffset - rect.Left;
            line.IsLayoutInCell = false;

            return line;
        }

        private static Shape SetRelativeToPage(Shape line, RectangleF rect)
        {
            line.RelativeHorizontalPosition = RelativeHorizontalPosition.Page;
            line.RelativeVerticalPosition = RelativeVerticalPosition.Page;

            line.Left = 30;
            line.Top = rect.Top;

            // NOTE: we used to rely on specifying a width that would extend to hit the left edge of the BBox,
            // but that failed nearly 1/4 of the time, seemingly based on some digit rounding errors,
            // resulting in the line being drawn under the text.
            line.Width = 0;

            // Keeps a line anchored in a table cell from being laid out within the cell.
            line.IsLayoutInCell = false;

            return line;
        }
    }
}
