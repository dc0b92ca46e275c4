using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Utilities.NetStandard.Text;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering
{
    /// <summary>
    /// The spreadsheet renderer of the departures-cell composer. A literal and a departure data field are a
    /// run of characters; a line break ends the cell's item and the next begins on a new line.
    /// </summary>
    internal static class XlsxDeparturesCellComposer
    {
        /// <summary>
        /// Composes departure number <paramref name="number"/> of <paramref name="departure"/> into the rich
        /// text the spreadsheet cell holds.
        /// </summary>
        public static XlsxRichText Compose(
            IReadOnlyList<TemplateSegment> segments, XlsxDeparture departure, int number
        ) {
            // A template that is just one rich field takes that field's rich value whole, with no
            // partitioning into items.
            var loneField = DeparturesCellComposer.LoneRichField(segments);
            if (loneField is not null)
                return XlsxDepartureValues.Rich(loneField.Id, departure);

            List<XlsxRichText> items = [];
            foreach (var group in DeparturesCellComposer.Partition(segments)) {
                XlsxRichText item;
                switch (group) {
                    case DepartureFillGroup.Inline inline: {
                        item = Render(inline.Segments, departure, number);

                        // An item whose fields all rendered empty is skipped, so its decoration
                        // alone never becomes a line in the cell.
                        if (DeparturesCellComposer.IsBareDecoration(inline.Segments, item.Text))
                            continue;
                        break;
                    }
                    case DepartureFillGroup.Block block:
                        item = XlsxDepartureValues.Rich(block.Field.Id, departure);
                        break;
                    // Any other group kind adds nothing to the cell.
                    default:
                        continue;
                }

                items.Add(item);
            }

            // Items are joined with line breaks, so each surviving group starts on its own line;
            // no items gives an empty join.
            return XlsxRichText.Join("\n", items);
        }

        /// <summary>
        /// Renders a single item: its literals and data fields, in order.
        /// </summary>
        private static XlsxRichText Render(
            IReadOnlyList<TemplateSegment> segments, XlsxDeparture departure, int number
        ) => XlsxRichText.Join(
            string.Empty,
            segments.Select(segment => {
                switch (segment) {
                    case TemplateSegment.Literal literal:
                        return XlsxRichText.Plain(literal.Text);
                    case TemplateSegment.Token token:
                        var field = DepartureFields.DataField(token.Id);
                        // A field with a scalar renderer is formatted from the departure's
                        // summary, so it sees the departure number and page.
                        if (field is not null && field.Scalar is { } scalar)
                            return XlsxRichText.Plain(scalar(
                                XlsxDepartureValues.Summary(departure, number)
                            ));

                        field = DepartureFields.DataField(token.Id);
                        if (field is not null && field.Kind == DepartureFieldKind.Rich)
                            return XlsxDepartureValues.Rich(field.Id, departure);

                        // A token that names no known scalar or rich field is written back as its
                        // braced id, keeping it visible in the cell.
                        return XlsxRichText.Plain($"{{{token.Id}}}");

                    default:
                        // Any other segment kind contributes nothing.
                        return XlsxRichText.Empty;
                }
            })
        );
    }
}
