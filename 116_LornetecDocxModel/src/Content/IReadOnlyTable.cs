/*
 * Read-only table block exposing its TableGrid and a style of table properties.
 */
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;

namespace Lornetec.Docx.Model.Content
{
    public interface IReadOnlyTable : IReadOnlyDocxContentContainer, IReadOnlyBlockContent
    {
        TableGrid Grid { get; }

        Style<TableProperties> Style { get; }
    }
}
