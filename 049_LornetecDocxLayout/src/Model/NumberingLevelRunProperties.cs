/*
 * Holds the character formatting for a numbering level as an immutable record, where a null
 * property means no value was given. Record value equality lets IsEmpty compare an instance
 * against one shared default.
 */
namespace Lornetec.Docx.Layout.Model
{
    public sealed record NumberingLevelRunProperties
    {
        public string? FontFamily { get; init; }
        public string? EastAsianFontFamily { get; init; }
        public string? ComplexScriptFontFamily { get; init; }
        public FontHint? FontHint { get; init; }
        public double? FontSize { get; init; }
        public bool? Bold { get; init; }
        public bool? Italic { get; init; }
        public bool? Caps { get; init; }
        public bool? SmallCaps { get; init; }
        public UnderlineStyle? Underline { get; init; }
        public bool? Strikethrough { get; init; }
        public bool? DoubleStrikethrough { get; init; }
        public bool? Vanish { get; init; }
        public ColorRgb? Color { get; init; }
        /// <summary>
        /// This flag is separate from Color, so a record can be marked as specifying a color while
        /// Color is null.
        /// </summary>
        public bool ColorSpecified { get; init; }
        public ColorRgb? HighlightColor { get; init; }
        public bool HighlightSpecified { get; init; }
        public ColorRgb? ShadingColor { get; init; }
        public double? CharacterSpacing { get; init; }
        public double? CharacterScale { get; init; }
        public double? VerticalPositionPoints { get; init; }
        public VerticalAlignment? VertAlign { get; init; }
        public bool? BoldComplexScript { get; init; }
        public bool? ItalicComplexScript { get; init; }
        public double? FontSizeComplexScript { get; init; }

        /// <summary>
        /// One shared default instance, which init-only properties keep from changing.
        /// </summary>
        private static readonly NumberingLevelRunProperties EmptyValue = new();
        public static NumberingLevelRunProperties Empty => EmptyValue;
        /// <summary>
        /// Record equality compares every property, so this is true only when all nullable values
        /// are null and both flags are false. Setting Bold = false alone makes it false, since
        /// false differs from null.
        /// </summary>
        public bool IsEmpty => Equals(Empty);
    }
}
