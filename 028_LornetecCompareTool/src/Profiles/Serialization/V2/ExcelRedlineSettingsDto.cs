/*
 * Carries the Excel comparison options in a serializable record and converts them to and from
 * ExcelRedlineSettings. From copies only the seven option values. ToExcelRedlineSettings copies
 * them back and builds the markup colours and text styles from the RedlineSettings passed in, so
 * markup is never stored in the record itself.
 */
using Lornetec.Docx.Common.Settings;
using System.Drawing;

namespace Lornetec.CompareTool.Profiles.Serialization.V2;

public record ExcelRedlineSettingsDto
{
    public ExcelRedlineCompareType RedlineCompareType { get; set; }

    public bool FormulaChangeNotesVisible { get; set; }

    public bool DetectColumnEdits { get; set; }

    public bool DetectRowEdits { get; set; }

    public int MaximumCellEditsPerSheet { get; set; }

    public bool ShowMatchesInGreyscale { get; set; }

    public bool IsExcelMaximumChangesPerSheetEnabled { get; set; }

    /// <summary>
    /// Rows and columns share colours. Deleted rows and deleted columns both take
    /// CellDelete.HighlightColor, and inserted ones both take CellInsert.HighlightColor. Deleted
    /// and inserted cell text use the TextDeletion and TextInsertion styles.
    /// </summary>
    public ExcelRedlineSettings ToExcelRedlineSettings(RedlineSettings markupScheme)
    {
        return new ExcelRedlineSettings
        {
            RedlineCompareType = RedlineCompareType,
            FormulaChangeNotesVisible = FormulaChangeNotesVisible,
            DetectColumnEdits = DetectColumnEdits,
            DetectRowEdits = DetectRowEdits,
            MaximumCellEditsPerSheet = MaximumCellEditsPerSheet,
            IsExcelMaximumChangesPerSheetEnabled = IsExcelMaximumChangesPerSheetEnabled,
            ShowMatchesInGreyscale = ShowMatchesInGreyscale,
            MarkupSettings = new ExcelRedlineMarkupSettings
            {
                DeletedTextStyle = ConvertToExcelCellStyle(markupScheme.TextDeletion),
                InsertedTextStyle = ConvertToExcelCellStyle(markupScheme.TextInsertion),
                DeletedRowColour = markupScheme.CellDelete.HighlightColor,
                InsertedRowColour = markupScheme.CellInsert.HighlightColor,
                DeletedColumnColour = markupScheme.CellDelete.HighlightColor,
                InsertedColumnColour = markupScheme.CellInsert.HighlightColor,
            },
        };
    }

    public static ExcelRedlineSettingsDto From(ExcelRedlineSettings settings)
    {
        return new ExcelRedlineSettingsDto
        {
            RedlineCompareType = settings.RedlineCompareType,
            FormulaChangeNotesVisible = settings.FormulaChangeNotesVisible,
            DetectColumnEdits = settings.DetectColumnEdits,
            DetectRowEdits = settings.DetectRowEdits,
            MaximumCellEditsPerSheet = settings.MaximumCellEditsPerSheet,
            IsExcelMaximumChangesPerSheetEnabled = settings.IsExcelMaximumChangesPerSheetEnabled,
            ShowMatchesInGreyscale = settings.ShowMatchesInGreyscale,
        };
    }

    /// <summary>
    /// A style with no text colour falls back to black. The decoration merges the underline and
    /// strikethrough flags with a bitwise OR, so a style that has both produces Underline |
    /// StrikeThrough.
    /// </summary>
    private static ExcelCellTextStyle ConvertToExcelCellStyle(RedlineTextStyle style)
    {
        var excelTextStyle = new ExcelCellTextStyle
        {
            TextColour = style.TextColor ?? Color.Black,
            TextDecoration = GetUnderline(style) | GetStrikethrough(style)
        };

        return excelTextStyle;
    }

    /// <summary>
    /// Any underline kind other than None collapses to the single Underline flag, and the same
    /// holds for strikethrough below.
    /// </summary>
    private static CellTextDecoration GetUnderline(RedlineTextStyle style) =>
        style.Underline != UnderlineStyle.None
            ? CellTextDecoration.Underline
            : CellTextDecoration.None;

    private static CellTextDecoration GetStrikethrough(RedlineTextStyle style) =>
        style.Strikethrough != StrikethroughStyle.None
            ? CellTextDecoration.StrikeThrough
            : CellTextDecoration.None;
}
