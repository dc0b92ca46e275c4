using System.Drawing;

namespace Lornetec.PDF.Compare.Highlights
{
    /// <summary>
    /// This palette defines a set of highlight colors used by the PDF export.
    /// </summary>
    public static class PdfExportDefaultColorPalette
    {
        /// <summary>
        /// Alpha 102 of 255 (about 40%) keeps the text under an insert, delete or move highlight
        /// readable.
        /// </summary>
        public static Color InsertHighlightColor => Color.FromArgb(102, 91, 193, 165);
        public static Color DeleteHighlightColor => Color.FromArgb(102, 255, 81, 102);

        public static Color MoveHighlightColor => Color.FromArgb(102, 51, 102, 204);

        /// <summary>
        /// Underline and deletion marks are fully opaque, unlike the highlight fills above.
        /// </summary>
        public static Color UnderlineColor => Color.FromArgb(67, 176, 147);
        public static Color DeletionMarkColor => Color.FromArgb(241, 0, 32);

        public static Color MoveUnderlineColor => Color.FromArgb(51, 102, 204);
        /// <summary>
        /// Moved text uses one colour for both its underline and its deletion mark.
        /// </summary>
        public static Color MoveDeletionMarkColor => MoveUnderlineColor;
    }
}
