using System.Runtime.CompilerServices;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering
{
    /// <summary>
    /// The spreadsheet renderer's value source. The scalar fields come from <see cref="DepartureSummary"/>;
    /// each rich field is this renderer's own, over its own model.
    /// </summary>
    internal static class XlsxDepartureValues
    {
        /// <summary>
        /// The summary carries only the departure number and page; scalar fields can read nothing
        /// else of the departure.
        /// </summary>
        public static DepartureSummary Summary(XlsxDeparture departure, int number) =>
            new(number, departure.Page);

        /// <summary>
        /// <see cref="XlsxRichText"/> for the given data field, and nothing for a departure that holds no
        /// comments.
        /// </summary>
        public static XlsxRichText Rich(DepartureFieldId field, XlsxDeparture departure) => field switch {
            DepartureFieldId.Reference => XlsxRichText.Plain(departure.SectionReferenceText),
            DepartureFieldId.Departure => departure.Paragraphs,
            DepartureFieldId.ReviewNotes => departure.Comments ?? XlsxRichText.Empty,
            DepartureFieldId.Page
                or DepartureFieldId.DepartureId
                or DepartureFieldId.CommercialImpact
                => throw new InvalidCaseException(
                    $"Departures field '{field}' has no rich value"
                ),
            _ => throw new SwitchExpressionException(field)
        };
    }
}
