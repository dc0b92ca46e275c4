/*
 * Shades table cells marked as inserted or deleted with the highlight colour set for that revision
 * kind in the redline settings. A cell with any other revision, or whose configured colour is
 * empty, is left as it is.
 */
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Common.Settings;
using ColorShadingExtensions;

namespace CellRevisions;

internal sealed class CellHighlighter
{
    private readonly RedlineSettings _settings;

    public CellHighlighter(RedlineSettings settings)
    {
        _settings = settings;
    }

    public void HighlightCell(TableCell cell)
    {
        switch (cell.Revision)
        {
            case Revision.CellDelete: // Deleted cell
                if (!_settings.CellDelete.HighlightColor.IsEmpty)
                {
                    var shading = ShadingColorExtensions.ToShading(_settings.CellDelete.HighlightColor);
                    cell.Style = cell.Style.WithProperty(shading);
                }
                break;
            case Revision.CellInsert: // Inserted cell
                if (!_settings.CellInsert.HighlightColor.IsEmpty)
                {
                    var shading = ShadingColorExtensions.ToShading(_settings.CellInsert.HighlightColor);
                    cell.Style = cell.Style.WithProperty(shading);
                }
                break;
        }
    }
}
