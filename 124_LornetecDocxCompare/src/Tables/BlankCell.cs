/*
 * Provides one shared placeholder cell, created on first access, with no element, all positions
 * set to -1 and empty content.
 */
using Lornetec.TableDiff.Interfaces;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Tables;

internal class BlankCell : Cell, IBlankCell
{
    /// <summary>
    ///     Use <see cref="Instance" />.
    /// </summary>
    private BlankCell(IReadOnlyXElement element, int rowIndex, int colIndex, int colSpan,
        string content)
        : base(element, rowIndex, colIndex, colSpan, content)
    {
    }

    /// <summary>
    /// With empty content, IsEmpty is true for this placeholder.
    /// </summary>
    public static BlankCell Instance => _instance ?? (_instance = new BlankCell(null, -1, -1, -1, string.Empty));

    private static BlankCell _instance = null;
}
