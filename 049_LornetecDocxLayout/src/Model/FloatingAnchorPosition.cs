namespace Lornetec.Docx.Layout.Model
{
    /// <summary>Immutable position for a DrawingML anchor axis.</summary>
    public sealed record FloatingAnchorPosition(
        FloatingRelativeFrom RelativeFrom,
        FloatingAlignment Alignment,
        double OffsetPoints)
    {
        /// <summary>
        /// Horizontal offsets default to the column and vertical ones to the paragraph, both with
        /// zero offset.
        /// </summary>
        public static FloatingAnchorPosition DefaultHorizontal { get; } =
            new(FloatingRelativeFrom.Column, FloatingAlignment.Offset, 0);

        public static FloatingAnchorPosition DefaultVertical { get; } =
            new(FloatingRelativeFrom.Paragraph, FloatingAlignment.Offset, 0);

        /// <summary>Offset as a fraction of the relevant object/page dimension when available.</summary>
        public double? OffsetPercent { get; init; }
    }
}
