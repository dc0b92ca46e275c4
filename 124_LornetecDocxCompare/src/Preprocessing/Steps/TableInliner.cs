/*
 * Flattens WordprocessingML tables in a part into plain paragraphs. InlineTables collects every
 * w:tbl and converts them innermost first, so an enclosing table meets its nested tables already
 * turned into paragraphs. ConvertTable handles each direct w:tr in one of two ways. If the row is
 * simple, it is merged into one paragraph with tab runs between the cells; otherwise the row's
 * paragraphs are kept as separate elements. The table is then replaced by the collected
 * paragraphs, in row order.
 */
namespace Lornetec.Docx.Compare.Preprocessing.Steps {
    using System.Collections.Generic;
    using System.Linq;
    using Lornetec.Docx.Format;
    using Lornetec.Docx.Schema;
    using Lornetec.Utilities.NetStandard.Extensions;
    using Lornetec.Xml;

    internal static class TableInliner {
        public static void InlineTables(DocxPart part) {
            // Reverse otherwise we don't process the nested tables.
            var tables = part.XRoot?.Descendants(XNames.W.tbl).ToList();
            if (tables == null) {
                return;
            }

            // Document order lists an enclosing table before any table nested in it, so the
            // reversed list reaches each nested table before its container.
            tables.Reverse();

            foreach (var table in tables) {
                ConvertTable(table);
            }
        }

        private static void ConvertTable(XElement table) {
            // All first-level <tr>.
            var rows = table.Elements(XNames.W.tr).ToList();

            // The replacement content, used at the end.
            var newElements = new List<XElement>();

            foreach (var row in rows) {
                // All cells.
                var cells = row.Elements(XNames.W.tc).ToList();

                // All paragraph elements. Taken as elements so that we can reference and modify the contents.
                var paragraphs = row.Descendants(XNames.W.p).ToList();

                // Example: a row with cells "Name" and "Value" has one paragraph per cell and 9
                // characters of text, so it becomes one paragraph reading Name, tab, Value.
                if (IsCellsSimple(cells)) {
                    var newParagraph = ConvertRow(paragraphs);

                    newElements.Add(newParagraph);
                } else {
                    // We add all the elements as is.
                    newElements.AddRange(paragraphs);
                }
            }

            table.ReplaceWith(newElements.ToArray());
        }

        /// <summary>
        /// A row is simple when each cell's only child besides tcPr is a single w:p and the row's
        /// text totals at most 200 characters; a row with no cells passes both tests.
        /// </summary>
        private static bool IsCellsSimple(List<XElement> cells) {
            return cells.All(a => {
                       // One paragraph only, besides the cell properties!
                       var contents = a.Elements()
                                       .Where(e => e.Name != XNames.W.tcPr)
                                       .ToList();

                       return
                           contents.Count == 1 &&
                           contents[0].Name == XNames.W.p;
                   })
                && CalculateWidth(cells) <= 200
                ;
        }

        /// <summary>
        /// Counts the characters of every w:t under the cells, spaces included.
        /// </summary>
        private static int CalculateWidth(List<XElement> cells) {
            return cells.Sum(tc => {
                       return tc.Descendants(XNames.W.t)
                                .Sum(t => t.Value.Length);
                   });
        }

        private static XElement ConvertRow(List<XElement> paragraphs) {
            var range = new XElement(XNames.W.p);

            // A row without paragraphs, such as one with no cells, yields an empty w:p.
            if (paragraphs.Count == 0) {
                return range;
            }

            // Copy paragraph properties from the first one found.
            var pPr = paragraphs[0].Element(XNames.W.pPr);
            // The other paragraphs' properties are dropped.
            if (pPr != null) {
                range.Add(new XElement(pPr));
            }

            // The non-pPr children of each paragraph are joined, with a run holding a w:tab
            // between paragraphs; ToList captures them before the removal below.
            var rows = paragraphs.Select(
                                     p => p.Elements()
                                           .Where(e => e.Name != XNames.W.pPr)
                                 )
                                 .Join(new XElement(XNames.W.r, new XElement(XNames.W.tab)))
                                 .ToList();

            // Remove the moved content from the source paragraphs.
            paragraphs.SelectMany(p => p.Elements()
                                        .Where(e => e.Name != XNames.W.pPr)
                      )
                      .Remove();

            // The elements are added only after being removed, so they have no parent when they
            // join the new paragraph.
            range.Add(rows);

            return range;
        }
    }
}
