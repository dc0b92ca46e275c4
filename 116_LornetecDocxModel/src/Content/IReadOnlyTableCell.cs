/*
 * Read-only table cell: a revisable block container styled with table-cell properties.
 */
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;

namespace Lornetec.Docx.Model.Content
{
    public interface IReadOnlyTableCell : IReadOnlyDocxContentContainer, IReadOnlyRevisable, IReadOnlyBlockContent
    {
        Style<TableCellProperties> Style { get; }
    }
}
