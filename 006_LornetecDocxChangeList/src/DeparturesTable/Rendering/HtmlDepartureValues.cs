/*
 * Reads the values of an HTML departure for the departures table. Scalar fields go through a
 * summary that holds the row number and the page. The three element-valued fields return their
 * rendered element lists.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering
{
    // The Html accessors for DepartureField.
    internal static class HtmlDepartureValues
    {
        public static DepartureSummary Summary(HtmlDeparture departure, int number)
        {
            // The number is not stored on the departure; the renderer passes the 1-based row
            // position.
            return new DepartureSummary(number, departure.Page);
        }

        // Rendered HTML for the element-valued fields. Fail-fast for the scalar fields.
        public static IReadOnlyList<XElement> Rich(DepartureFieldId field, HtmlDeparture departure)
        {
            switch (field)
            {
                case DepartureFieldId.Reference: return departure.SectionReference;
                case DepartureFieldId.Departure: return departure.Paragraphs;
                case DepartureFieldId.ReviewNotes: return departure.Comments;

                // These fields are read through the summary instead, so asking for their rich
                // value is a caller error.
                case DepartureFieldId.Page:
                case DepartureFieldId.DepartureId:
                case DepartureFieldId.CommercialImpact:
                    throw new InvalidCaseException($"Departures field '{field}' has no rich value");

                default:
                    // Reached only for an enum value not listed above, such as an integer cast to
                    // the enum.
                    throw new SwitchExpressionException(field);
            }
        }
    }
}
