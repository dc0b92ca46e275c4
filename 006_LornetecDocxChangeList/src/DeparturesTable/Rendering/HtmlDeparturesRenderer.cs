/*
 * Produces an HTML departures table from a template file. The template is parsed, the last row of
 * its first table becomes the repeated row, and the text outside that row gets title
 * substitutions. A plan compiled once from the row's cell texts says which cell or paragraph holds
 * which tokens. Each departure fills a deep copy of the row, the copies replace the template row,
 * and the document is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Lornetec.Culture;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Text;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering
{
    /// <summary>
    /// The template is read again on every render, so changes to the file are picked up without
    /// creating a new instance.
    /// </summary>
    internal class HtmlDeparturesRenderer
    {
        private readonly string templateFilePath;

        public HtmlDeparturesRenderer(string templateFilePath)
        {
            this.templateFilePath = templateFilePath;
        }

        public void RenderDepartures(
            IList<HtmlDeparture> departures,
            FilePath outputPath,
            string exportTitle)
        {
            // The template must be well-formed XML with a single root, otherwise parsing throws.
            var html = XElement.Parse(System.IO.File.ReadAllText(templateFilePath));

            var table = html.Descendants("table").First();
            // Earlier rows, such as header rows, stay as they are; only this last row is repeated.
            var rowTemplate = table.Descendants("tr").Last();

            FillHeader(html, rowTemplate, Substitutions(exportTitle));

            var plan = DepartureRowPlan.Compile(CellsOf(rowTemplate));
            // The copy constructor clones the row deeply, so the template stays untouched for
            // every departure. The first departure is numbered 1.
            var rows = departures
                .Select((departure, i) => FillRow(new XElement(rowTemplate), plan, departure, i + 1))
                .ToList();

            // With no departures, the template row is simply removed.
            rowTemplate.ReplaceWith(rows);

            html.Save(outputPath);
        }

        private static Dictionary<string, string> Substitutions(string exportTitle)
        {
            // Keys are case-insensitive, so a lookup for "title" finds the "Title" entry.
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["Title"] = Shared.DeparturesTable,
                ["Subtitle"] = exportTitle
            };
        }

        private static void FillHeader(
            XElement root,
            XElement rowTemplate,
            IReadOnlyDictionary<string, string> substitutions)
        {
            // Only cells outside the repeated row participate.
            var headerCells = new HashSet<XElement>(rowTemplate.Descendants());
            // Descendants leaves out the element itself, so the row is added to the set
            // explicitly.
            headerCells.Add(rowTemplate);

            // The list is snapshotted because setting Value replaces child nodes while the loop is
            // still running.
            foreach (var cell in root.Descendants().ToArray())
            {
                // Only leaf elements are expanded; their parents are skipped, but their leaf
                // children are visited separately.
                if (cell.HasElements || headerCells.Contains(cell))
                {
                    continue;
                }

                var expanded = DeparturesHeaderText.Expand(cell.Value, substitutions);
                if (expanded != null)
                {
                    cell.Value = expanded;
                }
            }
        }

        private static IReadOnlyList<IReadOnlyList<string>> CellsOf(XElement row)
        {
            // Each td gives one string per direct p child, or its whole text when it has none. For
            // example, a td with two p elements gives two strings. This order matches the order
            // Locate uses, so the plan's indices line up.
            return row.Descendants("td")
                .Select(td =>
                {
                    var paragraphs = td.Elements("p").ToList();
                    return paragraphs.Count > 0
                        ? paragraphs.Select(p => p.Value).ToList()
                        : (IReadOnlyList<string>)new[] { td.Value };
                })
                .ToList();
        }

        private static XElement FillRow(
            XElement row,
            DepartureRowPlan plan,
            HtmlDeparture departure,
            int number)
        {
            var cells = row.Descendants("td").ToList();

            // All targets are located before any replacement. If this ran lazily, replacing one
            // paragraph would shift the indices of later paragraphs in the same cell.
            foreach (var placement in plan.Placements.Select(p => Locate(cells, p)).ToList())
            {
                var content = ComposeCell(placement.target, departure, number);

                // Only the generator's bare cells keep their own element; a template author's
                // paragraphs are replaced wholesale, attributes and all.
                if (placement.replaceCell)
                {
                    placement.cell.ReplaceAll(content);
                }
                else
                {
                    placement.cell.ReplaceWith(content);
                }
            }

            return row;
        }

        private static (XElement cell, bool replaceCell, IReadOnlyList<TemplateSegment> target) Locate(
            IReadOnlyList<XElement> cells,
            DeparturePlacement placement)
        {
            var cell = cells[placement.CellIndex];
            var paragraphs = cell.Elements("p").ToList();
            // In a bare td the cell itself is the target, and ParagraphIndex is ignored.
            if (paragraphs.Count <= 0)
            {
                return (cell, true, placement.Segments);
            }

            return (paragraphs[placement.ParagraphIndex], false, placement.Segments);
        }

        private static IReadOnlyList<XElement> ComposeCell(
            IReadOnlyList<TemplateSegment> target,
            HtmlDeparture departure,
            int number)
        {
            // When the target is just one rich token, that field's elements are returned as they
            // are, with no p wrapper.
            var rich = DeparturesCellComposer.LoneRichField(target);
            if (rich != null)
            {
                return HtmlDepartureValues.Rich(rich.Id, departure);
            }

            var nodes = new List<XElement>();
            // Each inline run becomes one p, and each block field puts its rendered elements in
            // place, keeping their order.
            foreach (var group in DeparturesCellComposer.Partition(target))
            {
                switch (group)
                {
                    case DepartureFillGroup.Inline inline:
                        var composed = ComposeText(inline.Segments, departure, number);

                        // A wrapper that was only ever decoration around a lone block
                        // token is dropped.
                        if (DeparturesCellComposer.IsBareDecoration(inline.Segments, composed.Value))
                        {
                            break;
                        }

                        nodes.Add(composed);
                        break;

                    case DepartureFillGroup.Block block:
                        nodes.AddRange(HtmlDepartureValues.Rich(block.Field.Id, departure));
                        break;
                }
            }

            return nodes;
        }

        private static XElement ComposeText(
            IReadOnlyList<TemplateSegment> segments,
            HtmlDeparture departure,
            int number)
        {
            var p = new XElement("p");
            foreach (var segment in segments)
            {
                if (segment is TemplateSegment.Literal literal)
                {
                    // Empty literals are skipped so that no empty text nodes are added.
                    if (literal.Text.Length > 0)
                    {
                        p.Add(new XText(literal.Text));
                    }
                }
                else if (segment is TemplateSegment.Token token)
                {
                    if (DepartureFields.DataById.TryGetValue(token.Id, out var field))
                    {
                        Fill(p, field, departure, number);
                    }
                    else
                    {
                        // An unknown token is written back literally, so {Foo} stays as the text
                        // "{Foo}".
                        p.Add(new XText("{" + token.Id + "}"));
                    }
                }
            }

            return p;
        }

        private static void Fill(XElement into, DepartureField field, HtmlDeparture departure, int number)
        {
            if (field.Scalar is { } scalar)
            {
                // Scalar fields are formatted from the summary, which holds the row number and the
                // page.
                into.Add(new XText(scalar(HtmlDepartureValues.Summary(departure, number))));
                return;
            }

            foreach (var element in HtmlDepartureValues.Rich(field.Id, departure))
            {
                // Only the child nodes are added, so each rendered paragraph's own wrapper element
                // is dropped and its content flows into this p.
                into.Add(element.Nodes());
            }
        }
    }
}
