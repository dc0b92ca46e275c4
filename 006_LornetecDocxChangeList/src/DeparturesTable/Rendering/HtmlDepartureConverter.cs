/*
 * Turns document-model departures into HTML departures. The section reference, the paragraphs and
 * the comments each pass through the redline HTML formatter, and the page is carried over
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Redline.Html;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering
{
    public static class HtmlDepartureConverter
    {
        public static List<HtmlDeparture> Convert(IEnumerable<DocxDeparture> departures)
        {
            // Keeps input order, and the list is built eagerly so the source is enumerated only
            // once.
            return departures.Select(Convert).ToList();
        }

        public static HtmlDeparture Convert(DocxDeparture departure)
        {
            return new HtmlDeparture(
                Render(departure.SectionReference),
                Render(departure.Paragraphs),
                Render(departure.Comments),
                departure.Page
            );
        }

        private static IReadOnlyList<XElement> Render(IReadOnlyList<Paragraph> paragraphs)
        {
            // Paragraphs for which the formatter returns null are dropped, so the result can be
            // shorter than the input or even empty.
            return paragraphs
                .Select(RedlineHtmlFormatter.RenderElement)
                .Where(element => element != null)
                .Cast<XElement>()
                .ToList();
        }
    }
}
