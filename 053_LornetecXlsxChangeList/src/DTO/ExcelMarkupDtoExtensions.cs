/*
 * Converts redline markup settings into DTO form: the settings overload copies the six colours
 * directly and converts both text styles through the style overload.
 */
using Lornetec.Docx.Common.Settings;
namespace Lornetec.Xlsx.ChangeList.DTO;

public static class ExcelMarkupDtoExtensions
{
    /// <summary>
    /// Both text styles must be non-null, because the style overload reads their members directly.
    /// </summary>
    public static ExcelRedlineMarkupDto ToDto(this ExcelRedlineMarkupSettings settings) => new()
    {
        ChangedCellFormulaColour = settings.ChangedCellFormulaColour,
        ChangedCellValueColour = settings.ChangedCellValueColour,
        DeletedRowColour = settings.DeletedRowColour,
        DeletedColumnColour = settings.DeletedColumnColour,
        InsertedColumnColour = settings.InsertedColumnColour,
        InsertedRowColour = settings.InsertedRowColour,
        DeletedTextStyle = settings.DeletedTextStyle.ToDto(),
        InsertedTextStyle = settings.InsertedTextStyle.ToDto()
    };

    /// <summary>
    /// Only text colour and decoration carry over; TextDecoration maps to Decoration.
    /// </summary>
    public static ExcelTextStyleDto ToDto(this ExcelCellTextStyle style) => new()
    {
        TextColour = style.TextColour,
        Decoration = style.TextDecoration
    };
}
