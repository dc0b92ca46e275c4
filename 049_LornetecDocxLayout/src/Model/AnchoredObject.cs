/*
 * Immutable record describing a floating object's content, size in points, and its anchoring,
 * wrapping, distance and stacking settings. By default it sits at zero offset from the column
 * horizontally and from the paragraph vertically, with zero distances, allowed overlap and layout
 * in cell; changes are made through `with` copies.
 */
namespace Lornetec.Docx.Layout.Model
{
    /// <summary>Immutable description of a floating (anchored) DrawingML object.</summary>
    public sealed record AnchoredObject(
        AnchoredObjectContent Content,
        double WidthPoints,
        double HeightPoints)
    {
        /// <summary>
        /// Every instance shares one static default, which cannot change because its properties are
        /// init-only.
        /// </summary>
        public FloatingAnchorPosition Horizontal { get; init; } = FloatingAnchorPosition.DefaultHorizontal;

        public FloatingAnchorPosition Vertical { get; init; } = FloatingAnchorPosition.DefaultVertical;

        public FloatingWrap Wrap { get; init; }

        public FloatingWrapSide WrapSide { get; init; }

        public FloatingWrapPolygon? WrapPolygon { get; init; }

        public FloatingDistances Distances { get; init; } = FloatingDistances.Zero;

        public FloatingDistances EffectExtent { get; init; } = FloatingDistances.Zero;

        public bool BehindDoc { get; init; }

        public uint RelativeHeight { get; init; }

        public bool AllowOverlap { get; init; } = true;

        public bool LayoutInCell { get; init; } = true;

        public bool SimplePosition { get; init; }

        public double SimpleXPoints { get; init; }

        public double SimpleYPoints { get; init; }

        public bool AutoFitHeight { get; init; }

        public FloatingRelativeSize? RelativeSize { get; init; }

        /// <summary>
        /// Defaults to an empty string, so it is never null unless explicitly set that way.
        /// </summary>
        public string SourcePath { get; init; } = "";
    }
}
