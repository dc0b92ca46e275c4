/*
 * Marks changed table cells with a background highlight taken from the redline settings and
 * removes it again; the change type is recovered by matching the background against the delete and
 * insert highlight colours.
 */
using Lornetec.Docx.Common.Settings;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Compare.Formatting;

internal class HtmlTableCellFormatter : IElementRedlineFormatter<HtmlTableCell>
{
    private readonly RedlineSettings _redlineSettings;

    public HtmlTableCellFormatter(RedlineSettings redlineSettings)
    {
        _redlineSettings = redlineSettings;
    }

    public void ApplyRedlineFormatting(HtmlTableCell element)
    {
        var style = _redlineSettings.ResolveCellStyle(element.ChangeType);
        if(style is not null)
            element.Style.AddBackgroundColor(style.HighlightColor);
    }

    public void RemoveRedlineFormatting(HtmlTableCell element)
    {
        if (element.ChangeType == ChangeType.Unchanged)
            return;
        
        element.Style.PopBackgroundColor();
    }
    
    public void RestoreChangeType(HtmlTableCell element)
    {
        var changeType = GetChangeTypeFromStyle(element);
        element.SetChangeType(changeType);
    }

    private ChangeType GetChangeTypeFromStyle(HtmlTableCell cell)
    {
        var color = cell.Style.GetBackgroundColor();

        if (color is null) return ChangeType.Unchanged;
        // Deletion is checked before insertion, so if both settings use the same colour the cell
        // reads as Deleted; a missing background or any other colour reads as Unchanged.
        if (_redlineSettings.CellDelete.HighlightColor.IsSameRgb(color.Value))
            return ChangeType.Deleted;
        if(_redlineSettings.CellInsert.HighlightColor.IsSameRgb(color.Value))
            return ChangeType.Inserted;
        return ChangeType.Unchanged;
    }
}
