using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Text;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering
{
    /// <summary>
    /// The one combined departures row carried by the workbook: the template's header row gives
    /// each column's header text, expanded up front ( <see cref="HeaderText"/>), and the body
    /// row's cell paragraphs are kept as template segments taken from
    /// <see cref="CombinedRowPlan.Placements"/>, so <see cref="Compose"/> renders straight from
    /// the cached segments.
    /// </summary>
    internal sealed class XlsxCombinedTemplate
    {
        /// <summary>
        /// The map is empty, so header expansion never resolves a field key to a column; a null
        /// result keeps the paragraph text as written.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> ColumnByFieldKey =
            new Dictionary<string, string>();

        private readonly IReadOnlyList<string> _headerTexts;

        /// <summary>
        /// Indexed by template cell, then paragraph, then segment; a paragraph with no plan
        /// placement holds one literal segment.
        /// </summary>
        private readonly IReadOnlyList<IReadOnlyList<IReadOnlyList<TemplateSegment>>> _cellLines;

        private XlsxCombinedTemplate(
            CombinedRowPlan plan,
            IReadOnlyList<string> headerTexts,
            IReadOnlyList<IReadOnlyList<IReadOnlyList<TemplateSegment>>> cellLines)
        {
            Plan = plan;
            _headerTexts = headerTexts;
            _cellLines = cellLines;
        }

        public CombinedRowPlan Plan { get; }

        public static XlsxCombinedTemplate Read(FilePath path)
        {
            // The document model is disposed on return, so everything needed later is copied out
            // into header texts and segments first.
            using var model = DocxModel.Open(path);
            var (headerRow, bodyRow, plan) =
                CombinedTemplateTable.Read(
                    model.MainDocumentPart.Root.Body,
                    _ => System.Array.Empty<double?>());

            return new XlsxCombinedTemplate(
                plan,
                HeaderTexts(headerRow),
                Lines(plan, DeparturesTemplateText.CellParagraphTexts(bodyRow)));
        }

        /// <summary>
        /// Throws when the index lies past the header row's cell count.
        /// </summary>
        public string HeaderText(int templateCell) => _headerTexts[templateCell];

        /// <summary>
        /// Renders one detail-row body cell: its paragraphs joined by <c>\n</c> from their cached
        /// segments, each composed for the given departure and number.
        /// </summary>
        public XlsxRichText Compose(int templateCell, XlsxDeparture view, int number) =>
            XlsxRichText.Join("\n", _cellLines[templateCell].Select(
                segments => XlsxDeparturesCellComposer.Compose(segments, view, number)));

        /// <summary>
        /// The scalar field bound to <paramref name="templateCell"/> when that cell has exactly one
        /// renderable paragraph and that paragraph holds a lone scalar field, else <c>null</c>.
        /// </summary>
        public DepartureField LoneScalar(int templateCell)
        {
            // Non-renderable paragraphs are dropped before counting, so a cell with one field
            // paragraph plus blank ones still counts as a lone scalar.
            IReadOnlyList<TemplateSegment>[] paragraphs = _cellLines[templateCell]
                .Where(DeparturesCellComposer.IsRenderable)
                .ToArray();
            if (paragraphs.Length != 1)
            {
                return null;
            }
            DepartureField field = DeparturesCellComposer.LoneField(paragraphs[0]);
            // A lone field of any other kind yields null, the same as a cell with several
            // paragraphs.
            return field != null && field.Kind == DepartureFieldKind.Scalar ? field : null;
        }

        /// <summary>
        /// Each header cell's non-empty paragraph texts, expanded and joined by <c>\n</c>.
        /// </summary>
        private static IReadOnlyList<string> HeaderTexts(TableRow headerRow) =>
            headerRow.Descendants<TableCell>()
                .Select(cell => string.Join("\n", cell.Elements<Paragraph>()
                    .Select(DeparturesTemplateText.TokenText)
                    .Where(text => text.Length > 0)
                    .Select(text => DeparturesHeaderText.Expand(text, ColumnByFieldKey) ?? text)))
                .ToList();

        /// <summary>
        /// Each body cell's paragraphs as segments: the plan's placement for that paragraph where
        /// there is one, else the paragraph's text as a single literal.
        /// </summary>
        private static IReadOnlyList<IReadOnlyList<IReadOnlyList<TemplateSegment>>> Lines(
            CombinedRowPlan plan,
            IReadOnlyList<IReadOnlyList<string>> stored)
        {
            // ToDictionary throws when two placements share a cell and paragraph index, so the
            // plan must place each paragraph at most once.
            var segmentsAt = plan.Placements.ToDictionary(
                placement => (placement.CellIndex, placement.ParagraphIndex),
                placement => placement.Segments);
            // Cell and paragraph indices come from the order of the stored texts, and the
            // placements must use the same numbering to be found.
            return stored.Select((paragraphs, cell) => paragraphs
                .Select((text, paragraph) => segmentsAt.TryGetValue(
                    (cell, paragraph),
                    out IReadOnlyList<TemplateSegment> segments)
                    ? segments
                    : new TemplateSegment[] { new TemplateSegment.Literal(text) })
                .ToList()).ToList();
        }
    }
}
