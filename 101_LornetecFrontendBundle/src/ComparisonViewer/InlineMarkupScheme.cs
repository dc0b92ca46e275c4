/*
 * Plain data holders that describe inline markup styles. A cell style carries only a highlight
 * color. A text style adds a text color and nullable enums for strikethrough, underline, emphasis
 * and weight, where null means the value is not set. The scheme groups thirteen named styles for
 * text deletions, insertions and moves and for changes to table cells, columns and rows;
 * CellModified uses a text style and the other cell, column and row entries use cell styles. Every
 * constructor argument is optional, and the scheme constructor swaps any missing style for an
 * empty one.
 */
namespace Lornetec.FrontendBundle.ComparisonViewer
{
    /// <inheritdoc cref="IInlineMarkupSchemeCellStyle"/>
    public class InlineMarkupSchemeCellStyle : IInlineMarkupSchemeCellStyle
    {
        /// <summary>
        /// Holds whatever string was supplied; it is not checked for color format, and it is null
        /// when omitted.
        /// </summary>
        public string HighlightColor { get; set; }

        /// <inheritdoc/>
        public InlineMarkupSchemeCellStyle(
            string highlightColor = null)
        {
            this.HighlightColor = highlightColor;
        }
    }

    /// <inheritdoc cref="IInlineMarkupSchemeTextStyle"/>
    public class InlineMarkupSchemeTextStyle : IInlineMarkupSchemeTextStyle
    {
        /// <inheritdoc/>
        public string HighlightColor { get; set; }

        /// <inheritdoc/>
        public EInlineMarkupSchemeTextStyleStrikethrough? Strikethrough { get; set; }

        /// <inheritdoc/>
        public string TextColor { get; set; }

        /// <inheritdoc/>
        public EInlineMarkupSchemeTextStyleUnderline? Underline { get; set; }

        /// <inheritdoc/>
        public EInlineMarkupSchemeTextStyleEmphasis? Emphasis { get; set; }

        /// <inheritdoc/>
        public EInlineMarkupSchemeTextStyleWeight? Weight { get; set; }

        /// <inheritdoc/>
        public InlineMarkupSchemeTextStyle(
            string highlightColor = null,
            EInlineMarkupSchemeTextStyleStrikethrough? strikethrough = null,
            string textColor = null,
            EInlineMarkupSchemeTextStyleUnderline? underline = null,
            EInlineMarkupSchemeTextStyleEmphasis? emphasis = null,
            EInlineMarkupSchemeTextStyleWeight? weight = null
        )
        {
            // Each argument is stored as given, with no validation or defaults, so any value left
            // out stays null.
            this.HighlightColor = highlightColor;
            this.Strikethrough = strikethrough;
            this.TextColor = textColor;
            this.Underline = underline;
            this.Emphasis = emphasis;
            this.Weight = weight;
        }
    }


    /// <inheritdoc cref="IInlineMarkupScheme"/>
    public class InlineMarkupScheme : IInlineMarkupScheme
    {
        /// <inheritdoc/>
        public IInlineMarkupSchemeCellStyle CellDelete { get; set; }

        /// <inheritdoc/>
        public IInlineMarkupSchemeCellStyle CellInsert { get; set; }

        /// <inheritdoc/>
        public IInlineMarkupSchemeCellStyle CellMerge { get; set; }

        /// <inheritdoc/>
        public IInlineMarkupSchemeTextStyle CellModified { get; set; }

        /// <inheritdoc/>
        public IInlineMarkupSchemeCellStyle CellSplit { get; set; }

        /// <inheritdoc/>
        public IInlineMarkupSchemeCellStyle ColumnDeleted { get; set; }

        /// <inheritdoc/>
        public IInlineMarkupSchemeCellStyle ColumnInserted { get; set; }

        /// <inheritdoc/>
        public IInlineMarkupSchemeCellStyle RowDeleted { get; set; }

        /// <inheritdoc/>
        public IInlineMarkupSchemeCellStyle RowInserted { get; set; }

        /// <inheritdoc/>
        public IInlineMarkupSchemeTextStyle TextDeletion { get; set; }

        /// <inheritdoc/>
        public IInlineMarkupSchemeTextStyle TextInsertion { get; set; }

        /// <inheritdoc/>
        public IInlineMarkupSchemeTextStyle TextMoveFrom { get; set; }

        /// <inheritdoc/>
        public IInlineMarkupSchemeTextStyle TextMoveTo { get; set; }

        /// <inheritdoc/>
        public InlineMarkupScheme(
            IInlineMarkupSchemeTextStyle textDeletion = null,
            IInlineMarkupSchemeTextStyle textInsertion = null,
            IInlineMarkupSchemeTextStyle textMoveFrom = null,
            IInlineMarkupSchemeTextStyle textMoveTo = null,
            IInlineMarkupSchemeCellStyle cellDelete = null,
            IInlineMarkupSchemeCellStyle cellInsert = null,
            IInlineMarkupSchemeCellStyle cellMerge = null,
            IInlineMarkupSchemeCellStyle cellSplit = null,
            IInlineMarkupSchemeTextStyle cellModified = null,
            IInlineMarkupSchemeCellStyle columnDeleted = null,
            IInlineMarkupSchemeCellStyle columnInserted = null,
            IInlineMarkupSchemeCellStyle rowDeleted = null,
            IInlineMarkupSchemeCellStyle rowInserted = null)
        {
            // When an argument is null, an empty style is created in its place, so every style
            // property is non-null once construction ends, although the setters can still assign
            // null later. Each default is its own instance, so changing one style does not change
            // another.
            this.TextDeletion = textDeletion ?? new InlineMarkupSchemeTextStyle();
            this.TextInsertion = textInsertion ?? new InlineMarkupSchemeTextStyle();
            this.TextMoveFrom = textMoveFrom ?? new InlineMarkupSchemeTextStyle();
            this.TextMoveTo = textMoveTo ?? new InlineMarkupSchemeTextStyle();
            // The cell-level defaults are empty cell styles whose HighlightColor is null.
            this.CellDelete = cellDelete ?? new InlineMarkupSchemeCellStyle();
            this.CellInsert = cellInsert ?? new InlineMarkupSchemeCellStyle();
            this.CellMerge = cellMerge ?? new InlineMarkupSchemeCellStyle();
            this.CellSplit = cellSplit ?? new InlineMarkupSchemeCellStyle();
            // CellModified falls back to an empty text style rather than a cell style, matching
            // its property type.
            this.CellModified = cellModified ?? new InlineMarkupSchemeTextStyle();
            // The column and row defaults follow the same rule as the cell entries, with a new
            // empty cell style for each property.
            this.ColumnDeleted = columnDeleted ?? new InlineMarkupSchemeCellStyle();
            this.ColumnInserted = columnInserted ?? new InlineMarkupSchemeCellStyle();
            this.RowDeleted = rowDeleted ?? new InlineMarkupSchemeCellStyle();
            this.RowInserted = rowInserted ?? new InlineMarkupSchemeCellStyle();
        }
    }


}
