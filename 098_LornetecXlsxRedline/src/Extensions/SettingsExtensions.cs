/*
 * Translate redline settings into Aspose font values and compare-type checks: text-decoration
 * flags become strike and underline types, and the compare type decides whether values, formulas
 * or both are compared.
 */
using Aspose.Cells;
using Lornetec.Docx.Common.Settings;

namespace Lornetec.Xlsx.Redline.Extensions;

internal static class SettingsExtensions
{
    public static TextStrikeType ToTextStrikeType(this ExcelCellTextStyle textStyle)
    {
        // Other decoration flags are ignored, so a decoration with only Underline yields
        // TextStrikeType.None.
        return textStyle.TextDecoration.HasFlag(CellTextDecoration.StrikeThrough)
            ? TextStrikeType.Single
            : TextStrikeType.None;
    }

    public static FontUnderlineType ToUnderlineType(this ExcelCellTextStyle textStyle)
    {
        return textStyle.TextDecoration.HasFlag(CellTextDecoration.Underline)
            ? FontUnderlineType.Single
            : FontUnderlineType.None;
    }

    public static bool ShouldCompareCellValues(this ExcelRedlineCompareType type)
    {
        // FormulasOnly returns false here, and ValuesOnly returns false in
        // ShouldCompareCellFormulas.
        return type
            is ExcelRedlineCompareType.ValuesAndFormulas
            or ExcelRedlineCompareType.ValuesOnly;
    }

    public static bool ShouldCompareCellFormulas(this ExcelRedlineCompareType type)
    {
        return type
            is ExcelRedlineCompareType.ValuesAndFormulas
            or ExcelRedlineCompareType.FormulasOnly;
    }
}
