/*
 * Shades table cells whose revision marks them as inserted or deleted with the highlight colour
 * configured for that kind of change. Other cells, and any colour that is empty, leave the cell's
 * style unchanged.
 */
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.Properties;

namespace Lornetec.Docx.Redline;

internal sealed class TableFormatter
{
    private readonly RedlineSettings _redlineSettings;

    public TableFormatter(RedlineSettings redlineSettings)
    {
        _redlineSettings = redlineSettings;
    }

    /// <summary>
    /// Only CellInsert and CellDelete revisions are handled. The shading is applied to the cell's
    /// own style through WithProperty.
    /// </summary>
    public void Format(TableCell tableCell)
    {
        Revision? revision = tableCell.Revision;
        if (revision is Revision.CellInsert)
        {
            if (!_redlineSettings.CellInsert.HighlightColor.IsEmpty)
            {
                Shd shading = _redlineSettings.CellInsert.HighlightColor.ToShading();
                tableCell.Style = tableCell.Style.WithProperty(shading);
            }
        }
        else if (revision is Revision.CellDelete)
        {
            if (!_redlineSettings.CellDelete.HighlightColor.IsEmpty)
            {
                Shd shading = _redlineSettings.CellDelete.HighlightColor.ToShading();
                tableCell.Style = tableCell.Style.WithProperty(shading);
            }
        }
    }
}
