/*
 * Reads a table row's template text as one list per cell, each holding the joined text of that
 * cell's direct paragraphs in document order.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering
{
    internal static class DeparturesTemplateText
    {
        /// <summary>
        /// Descendants also reaches cells of any table nested in the row, but each cell contributes
        /// only its direct child paragraphs.
        /// </summary>
        public static IReadOnlyList<IReadOnlyList<string>> CellParagraphTexts(TableRow row) =>
            row.Descendants<TableCell>()
                .Select(cell => cell.Elements<Paragraph>().Select(TokenText).ToList())
                .ToList();

        /// <summary>
        /// Joins every Text descendant, so a token split across several runs reads back whole.
        /// </summary>
        public static string TokenText(Paragraph paragraph) =>
            paragraph.Descendants<Text>().Select(t => t.Value).StringConcat();
    }
}
