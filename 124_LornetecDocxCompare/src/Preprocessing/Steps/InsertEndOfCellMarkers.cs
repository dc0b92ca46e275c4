/*
 * Adds a marker element to every table cell in each content part before comparison, and afterwards
 * removes it and moves cell-level insert or delete revisions onto the cell's last paragraph mark.
 * Both passes do nothing when table comparison is off. The passes are meant to run in order on the
 * same document, since Postprocess removes the first marker it finds in each cell.
 */
using System;
using System.Linq;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using static Lornetec.Docx.Schema.XNames.W;

namespace Lornetec.Docx.Compare.Preprocessing.Steps
{
    /// <summary>
    /// Inserts end-of-cell markers to be paired during comparison with the
    /// kept part of merged cells.  Ensures it's possible to compare something
    /// like moving a cell contents with merging cells immediately before.
    /// </summary>
    internal class InsertEndOfCellMarkers : IProcessingStep
    {
        private readonly DocxCompareConfig config;
        /// <summary>
        /// Supplies the revision attributes given to the ins or del elements built from cell
        /// revisions.
        /// </summary>
        private readonly DocxCompareConfigHelper helper;

        public InsertEndOfCellMarkers(PreprocessingContext context)
        {
            this.config = context.DocxCompareConfig;
            this.helper = context.GetConfigHelper();
        }

        public void Preprocess(DocxDocument document)
        {
            // Postprocess checks the same flag, so no markers are added unless it will also remove
            // them.
            if (!config.CompareTables)
                return;

            foreach (
                var cell in document.ContentParts
                    .SelectMany(p => p.XRoot.AssertNotNull().Descendants(tc))
            )
            {
                // The marker is appended as the cell's last child, after its existing paragraphs.
                cell.Add(new XElement(DR.endOfCell));
            }
        }

        public void Postprocess(DocxDocument document)
        {
            if (!config.CompareTables)
                return;

            foreach (
                var cell in document.ContentParts
                    .SelectMany(p => p.XRoot.AssertNotNull().Descendants(tc))
            )
            {
                // Remove markers
                cell.Element(DR.endOfCell)?.Remove();

                // Only direct paragraph children count, so a cell with none is skipped and keeps
                // no revision data.
                var lastPara = cell.Elements(p).LastOrDefault();
                if (lastPara == null)
                    continue;

                // Remove any revision marking on the last paragraph, since we'll be
                // copying that into the end-of-cell run properties.
                lastPara
                    .Element(pPr)
                    ?.Element(rPr)
                    ?.Elements()
                    .Where(e => e.Name.IsAnyOf(ins, del, moveFrom, moveTo))
                    .Remove();

                // By now the last paragraph mark's ins, del, moveFrom and moveTo have been cleared
                // even if the cell has no revision. For example, a cellDel in tcPr becomes a del
                // in pPr/rPr, with pPr and rPr created if missing.
                var rPrChange = CopyCellRevisionInfo(cell.Element(tcPr));
                if (rPrChange != null)
                {
                    lastPara
                        .GetOrCreateElement(pPr, CT_P)
                        .GetOrCreateElement(rPr, CT_PPr)
                        .InsertInWmlOrder(rPrChange, CT_ParaRPr);
                }
            }
        }

        private XElement? CopyCellRevisionInfo(XElement? tcPr)
        {
            // Only the first cell revision element in tcPr is used.
            var revElement = tcPr?
                .Elements()
                .FirstOrDefault(e =>
                    e.Name.IsAnyOf(MarkupClass.CellRevisionElements)
                );

            if (revElement == null)
                return null;

            var elementName = revElement.Name.LocalName;
            switch (elementName)
            {
                case "cellDel":
                    return new XElement(del, helper.GetRevisionAttributes());
                case "cellIns":
                    return new XElement(ins, helper.GetRevisionAttributes());
                // Any other name listed as a cell revision element throws rather than being
                // skipped.
                default:
                    throw new InvalidOperationException(
                        $"Unexpected cell revision element {elementName}"
                    );
            }
        }
    }
}
