/*
 * Read-only table row: a revisable block container styled with table-row properties.
 */
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;

namespace Lornetec.Docx.Model.Content
{
    public interface IReadOnlyTableRow : IReadOnlyDocxContentContainer, IReadOnlyRevisable, IReadOnlyBlockContent
    {
        Style<TableRowProperties> Style { get; }
    }
}
