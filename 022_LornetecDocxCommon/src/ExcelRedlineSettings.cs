using System;

namespace Lornetec.Docx.Common.Settings
{
    /// <summary>
    /// Settings for redline Excel workbooks.
    /// </summary>
    [Serializable]
    public record ExcelRedlineSettings
    {
        /// <summary>
        /// Colours and text styles used to mark up changed cells.
        /// </summary>
        public ExcelRedlineMarkupSettings MarkupSettings { get; init; } = ExcelRedlineMarkupSettings.Default;

        /// <summary>
        /// Whether cell values, formulas or both are compared.
        /// </summary>
        public ExcelRedlineCompareType RedlineCompareType { get; init; } = ExcelRedlineCompareType.ValuesAndFormulas;

        /// <summary>
        /// Align rows so inserted and deleted rows are detected.
        /// </summary>
        public bool DetectRowEdits { get; init; } = true;

        /// <summary>
        /// Align columns so inserted and deleted columns are detected.
        /// </summary>
        public bool DetectColumnEdits { get; init; } = true;

        /// <summary>
        /// If true, matched cells are displayed in a shade of grey.
        /// </summary>
        public bool ShowMatchesInGreyscale { get; init; }

        /// <summary>
        /// Whether the notes describing formula changes are shown.
        /// </summary>
        public bool FormulaChangeNotesVisible { get; init; }

        /// <summary>
        /// The switch read together with <see cref="MaximumCellEditsPerSheet"/> to decide the edit budget per sheet.
        /// </summary>
        public bool IsExcelMaximumChangesPerSheetEnabled { get; init; }

        /// <summary>
        /// The number of cell edits marked up per sheet before the rest is left unmarked.
        /// </summary>
        public int MaximumCellEditsPerSheet { get; init; } = 10000;
    }
}
