using System;
using System.Drawing;

namespace Lornetec.Docx.Common.Settings
{
    /// <summary>
    /// Settings for markup of Excel redline documents.
    /// </summary>
    [Serializable]
    public record ExcelRedlineMarkupSettings
    {
        /// <summary>
        /// Shared by every instance and read only in the constructor, so the Excel defaults follow
        /// the general redline defaults instead of repeating their colours here.
        /// </summary>
        private static readonly RedlineSettings _defaultMarkup = new RedlineSettings();

        /// <inheritdoc cref="ExcelRedlineMarkupSettings"/>
        public static ExcelRedlineMarkupSettings Default => new ExcelRedlineMarkupSettings();

        /// <summary>
        /// The <see cref="ExcelCellTextStyle"/> to use when highlighting deleted content that only appears in the
        /// older document.
        /// </summary>
        public ExcelCellTextStyle DeletedTextStyle { get; init; }

        /// <summary>
        /// The <see cref="ExcelCellTextStyle"/> to use when highlighting content that only appears in the newer
        /// document.
        /// </summary>
        public ExcelCellTextStyle InsertedTextStyle { get; init; }

        /// <summary>
        /// The highlight Colour to use when markupping edits to value in e.g. formulaic cells.
        /// </summary>
        public Color ChangedCellValueColour { get; init; }

        /// <summary>
        /// The highlight Colour to use when markupping edits to formulae in cells.
        /// </summary>
        public Color ChangedCellFormulaColour { get; init; }

        /// <summary>
        /// The Colour to use when condition formatting rows that were removed in the newer revision.
        /// </summary>
        public Color DeletedRowColour { get; init; }

        /// <summary>
        /// The Colour to use when condition formatting rows that were added in the newer revision.
        /// </summary>
        public Color InsertedRowColour { get; init; }

        /// <summary>
        /// The Colour to use when condition formatting columns that were removed in the newer revision.
        /// </summary>
        public Color DeletedColumnColour { get; init; }

        /// <summary>
        /// The Colour to use when condition formatting columns that were added in the newer revision.
        /// </summary>
        public Color InsertedColumnColour { get; init; }

        /// <inheritdoc cref="ExcelRedlineMarkupSettings"/>
        public ExcelRedlineMarkupSettings()
        {
            // The general deletion colour wins when it is set, and red is used only when it is
            // null. This initializer replaces the black colour that ExcelCellTextStyle sets in its
            // own constructor.
            DeletedTextStyle = new ExcelCellTextStyle
            {
                TextColour = _defaultMarkup.TextDeletion.TextColor ?? TextColorPalette.Red.ToColor(),
                TextDecoration = CellTextDecoration.StrikeThrough
            };
            // Inserted text gets the general insertion colour, or dark blue when that is null. The
            // flags combine, so inserted text is both underlined and bold.
            InsertedTextStyle = new ExcelCellTextStyle
            {
                TextColour = _defaultMarkup.TextInsertion.TextColor ?? TextColorPalette.DarkBlue.ToColor(),
                TextDecoration = CellTextDecoration.Underline | CellTextDecoration.Bold
            };
            // Value changes get Color.Empty, unlike formula changes, which get a concrete light
            // yellow.
            ChangedCellValueColour = Color.Empty;
            ChangedCellFormulaColour = Color.LightYellow;
            // Rows and columns share one source, so deleted rows and deleted columns (and likewise
            // inserted ones) start with the same highlight colour. To tell them apart, set the
            // properties separately.
            DeletedRowColour = _defaultMarkup.CellDelete.HighlightColor;
            InsertedRowColour = _defaultMarkup.CellInsert.HighlightColor;
            DeletedColumnColour = _defaultMarkup.CellDelete.HighlightColor;
            InsertedColumnColour = _defaultMarkup.CellInsert.HighlightColor;
        }
    }
}
