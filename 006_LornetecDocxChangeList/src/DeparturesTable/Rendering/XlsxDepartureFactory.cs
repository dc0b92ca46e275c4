/*
 * Turns a departure entry into an XlsxDeparture. The constructor builds one
 * DepartureContentRenderer from the extraction parameters and context, and Build renders each
 * entry through it. Build then flattens the section reference to plain text and the paragraphs and
 * comments to rich text. Rich text comes only from each paragraph's Text and Break children:
 * breaks and paragraph boundaries become "\n" runs, and every Text child carries bold, strike,
 * underline and colour from its run properties.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Lornetec.Docx.ChangeList.DeparturesTable.Extraction;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Redline;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering
{
    public sealed class XlsxDepartureFactory
    {
        private readonly DepartureContentRenderer contentRenderer;

        public XlsxDepartureFactory(
            DepartureExtractionParameters parameters,
            DepartureExtractionContext context)
        {
            var contentFormatter = new StyledRunContentFormatter(parameters.RedlineSettings);
            // Only the highest clause Id in each ParentClauseId group is kept, so clauses 3 and 5
            // that share a parent contribute just 5.
            HashSet<int> parentClauseIds = parameters.ClausesData.Clauses
                .GroupBy(clause => clause.ParentClauseId)
                .Select(group => group.Max(clause => clause.Id))
                .AsHashSet();
            // ToDictionary throws if two extended clauses share an Id, and the token map is
            // rebuilt as a new dictionary.
            contentRenderer = new DepartureContentRenderer(
                context.ExtendedClauses.ToDictionary(clause => clause.Id),
                parentClauseIds,
                contentFormatter,
                context.TokenInfosById.ToDictionary(kv => kv.Key, kv => kv.Value),
                parameters.FullClauseText);
        }

        public XlsxDeparture Build(DepartureEntry entry)
        {
            DepartureContent content = contentRenderer.Render(entry);
            return new XlsxDeparture(
                PlainText(content.SectionReference),
                RichText(content.Paragraphs),
                RichText(content.Comments),
                entry.Page);
        }

        private static XlsxRichText RichText(IReadOnlyList<Paragraph> paragraphs)
        {
            if (paragraphs.Count == 0)
            {
                return new XlsxRichText(string.Empty, new List<XlsxTextRun>());
            }
            var parts = new List<XlsxTextRun>();
            for (int index = 0; index < paragraphs.Count; index++)
            {
                if (index > 0)
                {
                    // A "\n" run goes between paragraphs but not after the last, so paragraphs "A"
                    // and "B" give "A\nB".
                    parts.Add(XlsxTextRun.Default with { Text = "\n" });
                }
                foreach (IDocxContent child in paragraphs[index].Elements<IDocxContent>())
                {
                    switch (child)
                    {
                        case Text text:
                            parts.Add(TextRun(text));
                            break;
                        case Break:
                            parts.Add(XlsxTextRun.Default with { Text = "\n" });
                            break;
                    }
                }
            }
            // The plain text is the concatenation of the run texts, so it always matches the runs
            // exactly.
            return new XlsxRichText(string.Concat(parts.Select(run => run.Text)), parts);
        }

        private static XlsxTextRun TextRun(Text source)
        {
            RunProperties properties = source.Style.Properties;
            bool bold = properties.GetValueOrDefault<Bold>()?.IsActive == true;
            // A single strike counts when active, and a double strike counts only when its Value
            // is true.
            bool struck = properties.GetValueOrDefault<Strike>()?.IsActive == true
                || properties.GetValueOrDefault<Dstrike>()?.Value == true;
            Underline underline = properties.GetValueOrDefault<Underline>();
            // Any underline value other than "none" counts as underlined, while a missing value
            // does not.
            bool isUnderlined = underline?.Value is not null && underline.Value != "none";
            System.Drawing.Color? color = null;
            Lornetec.Docx.Model.Styles.Properties.Color declared =
                properties.GetValueOrDefault<Lornetec.Docx.Model.Styles.Properties.Color>();
            if (declared?.Value is not null)
            {
                try
                {
                    // The declared value is read as hex without a leading '#', so "FF0000" becomes
                    // "#FF0000", which is red.
                    color = System.Drawing.ColorTranslator.FromHtml("#" + declared.Value);
                }
                catch
                {
                    // An unrecognised colour value keeps the cell's default text colour.
                }
            }
            return new XlsxTextRun(source.Value, bold, struck, isUnderlined, color);
        }

        /// <summary>
        /// Flattens the same way as RichText but drops formatting, and children that are neither
        /// text nor breaks add nothing.
        /// </summary>
        private static string PlainText(IReadOnlyList<Paragraph> paragraphs) =>
            string.Join("\n", paragraphs.Select(paragraph =>
                string.Join(string.Empty, paragraph.Elements<IDocxContent>()
                    .Select(child => child switch
                    {
                        Text text => text.Value,
                        Break => "\n",
                        _ => string.Empty
                    }))));
    }
}
