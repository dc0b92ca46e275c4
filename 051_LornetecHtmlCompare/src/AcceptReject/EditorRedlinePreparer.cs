/*
 * Prepares a comparison result for an editor that cannot hold the redline model, by copying change
 * types and list structure into data attributes and then stripping the redline formatting. Prepare
 * fixes the order: change types are restored first, then paragraph list data and container change
 * types are written, and formatting is removed last. The paragraph pass walks every paragraph in
 * document order. It removes list labels that appear as text, records list levels, and feeds the
 * results to ReassembledRuns.Reconcile. EditorRedlineReader reads the same attribute names back.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using Lornetec.Docx.Common.Settings;
using Lornetec.Html.Compare.Formatting;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;
namespace Lornetec.Html.Compare.AcceptReject
{

    /// Turns comparison output into editable HTML. Change types and list markers the editor would lose are kept as
    /// data attributes on their elements, list labels written as text become list attributes, and the redline
    /// formatting is removed.
    internal static class EditorRedlinePreparer
    {
        public static void Prepare(HtmlDocument document, RedlineSettings settings, LayoutOptimisation layout)
        {
            var formatter = new RedlineFormatter(settings, layout);
            // Runs first because the paragraph pass and RestoreContainerChangeTypes both read
            // ChangeType.
            formatter.RestoreChangeTypes(document);
            PreserveParagraphAttributes(
                document,
                new HtmlListMarkerFormatter(settings, layout));
            RestoreContainerChangeTypes(document);
            // Runs after every step that inspects paragraphs and their marker runs.
            formatter.RemoveRedlineFormatting(document.Body);
        }

        private static void PreserveParagraphAttributes(HtmlDocument document, HtmlListMarkerFormatter markerFormatter)
        {
            List<HtmlParagraph> paragraphs = document.Body.Descendants<HtmlParagraph>().ToList();
            var sequence = new List<ReassembledRuns.Item>(paragraphs.Count);
            // Starts as null, so paragraphs before the first table get no leading separator.
            HtmlTable lastTable = null;

            // A null item separates the paragraphs of different tables.
            for (int i = 0; i < paragraphs.Count; i++)
            {
                HtmlParagraph paragraph = paragraphs[i];
                HtmlTable table = paragraph.Ancestors<HtmlTable>().FirstOrDefault();
                // Example: body paragraph P1 followed by P2 and P3 in table T gives the sequence
                // [P1, null, P2, P3].
                if (!ReferenceEquals(table, lastTable))
                {
                    sequence.Add(null);
                    lastTable = table;
                }

                // The change of the paragraph mark itself is kept as an attribute.
                ChangeType? paragraphChange = paragraph.ChangeType switch
                {
                    ChangeType.Inserted or ChangeType.RemovedAfterInsert => ChangeType.Inserted,
                    ChangeType.Removed or ChangeType.InsertedAfterRemove => ChangeType.Removed,
                    _ => null
                };
                if (paragraphChange.HasValue)
                {
                    // The nullable's ToString gives the enum name, which the reader parses back
                    // with TryParseDefined.
                    paragraph.Attributes["data-paragraph-mark"] = paragraphChange.ToString();
                }

                // A list label formatted as text is removed and kept as list attributes.
                HtmlListMarkerFormatter.MarkerText visible = markerFormatter.FindListMarkersFormattedAsText(paragraph);
                if (visible.Any())
                {
                    // The inserted label wins over the deleted one when both exist.
                    string spelled = (visible.InsertedMarker ?? visible.DeletedMarker)!.Value;
                    TextListMarker.Numbering labels = TextListMarker.Parse(spelled);
                    visible.DeletedMarker?.Remove();
                    visible.InsertedMarker?.Remove();
                    visible.Tab?.Remove();
                    // The level is read before ConvertToFrameworkMarker, because that clears both
                    // markers and would leave only a NullListMarker.
                    int textLevel = EffectiveMarker(paragraph).Level;
                    ConvertToFrameworkMarker(paragraph, labels);
                    sequence.Add(new ReassembledRuns.Item(paragraph, textLevel, spelled, labels));
                    continue;
                }

                // A list item whose label is found in its text is handled the same way.
                if (paragraph.IsListItem && TextListMarker.TryFind(paragraph, out TextListMarker.Recognized hidden))
                {
                    string spelled = hidden.Marker.Value;
                    int hiddenLevel = EffectiveMarker(paragraph).Level;
                    hidden.Marker.Remove();
                    hidden.Tab.Remove();
                    ConvertToFrameworkMarker(paragraph, hidden.Numbering);
                    sequence.Add(new ReassembledRuns.Item(paragraph, hiddenLevel, spelled, hidden.Numbering));
                    continue;
                }

                ListMarker effective = EffectiveMarker(paragraph);
                // Captured before OfferMixedSubNumberedMarker, which may clear the markers.
                int? level = effective is NullListMarker ? (int?)null : effective.Level;

                OfferMixedSubNumberedMarker(paragraph, paragraphs, i);
                // A paragraph with no marker adds null, which splits runs just like a table
                // change.
                sequence.Add(level is { } salvageLevel ? new ReassembledRuns.Item(paragraph, salvageLevel, null, null) : null);
            }

            ReassembledRuns.Reconcile(sequence);
        }

        private static void ConvertToFrameworkMarker(HtmlParagraph paragraph, TextListMarker.Numbering numbering)
        {
            // Attributes are written while the markers are still set, since they are cleared at
            // the end of this method.
            PreserveParagraphAttributes(paragraph, numbering);
            // The marker's indentation is kept as attributes before it is removed from the style.
            string columnLength = paragraph.Style.GetValue("margin-left");
            if (!string.IsNullOrEmpty(columnLength))
            {
                paragraph.Attributes["data-marker-column"] = columnLength;
            }
            string hangingIndent = paragraph.Style.GetValue("text-indent");
            // Only a negative (hanging) indent is kept, without its sign: "-18pt" is stored as
            // "18pt". A positive indent is dropped.
            if (hangingIndent is not null && hangingIndent.StartsWith('-'))
            {
                paragraph.Attributes["data-marker-indent"] = hangingIndent.TrimStart('-');
            }
            paragraph.Style.PopValue("margin-left");
            paragraph.Style.PopValue("text-indent");
            paragraph.Style.PopValue("tab-stops");
            paragraph.ListMarker = new NullListMarker();
            paragraph.PreviousListMarker = new NullListMarker();
        }

        /// A paragraph with a list marker that is not itself a list item keeps its list as attributes, with the
        /// number format taken from the nearest list item of the same kind and depth whose list declares a type.
        private static void OfferMixedSubNumberedMarker(
            HtmlParagraph paragraph,
            System.Collections.Generic.List<HtmlParagraph> paragraphs,
            int paragraphIndex)
        {
            ListMarker effective = EffectiveMarker(paragraph);
            // An li gets its list from its container. A paragraph with neither marker has nothing
            // to record.
            if (paragraph.TagName == "li" || effective is NullListMarker)
            {
                return;
            }
            bool ordered = effective is OrderedListMarker;

            // Lanes gives the li's ol/ul ancestors, and their count must equal the marker level.
            // Example: a level-2 ordered paragraph at index 5, an li at index 3 with type "a" and
            // one at index 8 with type "i" give distance 2 against 3, so "a" is chosen. OrderBy is
            // stable, so on a tie the earlier paragraph wins.
            string format = paragraphs
                .Select((sibling, index) => (Paragraph: sibling, Distance: Math.Abs(index - paragraphIndex)))
                .Where(entry => entry.Paragraph.TagName == "li")
                .Select(entry => (entry.Distance, Lists: Lanes(entry.Paragraph)))
                .Where(entry => entry.Lists.Count == effective.Level && (entry.Lists[0].TagName == "ol") == ordered)
                .OrderBy(entry => entry.Distance)
                .Select(entry => entry.Lists[0].Attributes?["type"])
                .FirstOrDefault(type => !string.IsNullOrEmpty(type));
            // With no typed neighbour, null numbering writes list and level but no data-format.
            PreserveParagraphAttributes(paragraph, format == null ? null : new TextListMarker.Numbering(format, null));
            // Unlike ConvertToFrameworkMarker, this keeps tab-stops and stores no indentation
            // attributes.
            paragraph.Style.PopValue("margin-left");
            paragraph.Style.PopValue("text-indent");
            paragraph.ListMarker = new NullListMarker();
            paragraph.PreviousListMarker = new NullListMarker();
        }

        private static ListMarker EffectiveMarker(HtmlParagraph paragraph)
            => paragraph.ListMarker is not NullListMarker ? paragraph.ListMarker : paragraph.PreviousListMarker;

        private static System.Collections.Generic.List<HtmlContainer> Lanes(HtmlParagraph paragraph)
            => paragraph.Ancestors<HtmlContainer>()
                .Where(ancestor => ancestor.TagName is "ol" or "ul")
                .ToList();

        /// <summary>
        /// Only differences between the previous and current markers are written.
        /// EditorRedlineReader falls back to data-list and data-level when the "before" attributes
        /// are missing, so equal values need no copy.
        /// </summary>
        private static void PreserveParagraphAttributes(HtmlParagraph paragraph, TextListMarker.Numbering numbering)
        {
            ListMarker current = paragraph.ListMarker;
            ListMarker previous = paragraph.PreviousListMarker;
            if (current is not NullListMarker)
            {
                paragraph.Attributes["data-list"] = ListStyleToken(current);
                paragraph.Attributes["data-level"] = current.Level.ToString(CultureInfo.InvariantCulture);
                if (numbering?.Format is { } format)
                {
                    paragraph.Attributes["data-format"] = format;
                }
                if (numbering?.Template is { } template)
                {
                    paragraph.Attributes["data-template"] = template;
                }
            }
            if (previous.ToParagraphType() != current.ToParagraphType())
            {
                // "none" tells the reader that there was no previous list, as distinct from a
                // missing attribute that means "same as now".
                paragraph.Attributes["data-list-before"] = previous is NullListMarker ? "none" : ListStyleToken(previous);
            }
            // Current may be a NullListMarker here, and its Level is still compared.
            if (previous is not NullListMarker && previous.Level != current.Level)
            {
                paragraph.Attributes["data-level-before"] = previous.Level.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Any marker that is not ordered maps to "unordered". Callers pass only markers that are
        /// not NullListMarker.
        /// </summary>
        private static string ListStyleToken(ListMarker marker) => marker is OrderedListMarker ? "ordered" : "unordered";

        private static void RestoreContainerChangeTypes(HtmlDocument document)
        {
            foreach (IRevisable change in document.Body.Descendants<IRevisable>().ToList())
            {
                // Paragraphs are skipped because their mark change is already in
                // data-paragraph-mark. The default change type writes no attribute, so the reader
                // leaves such elements as they are.
                if (change is not HtmlParagraph && change.ChangeType != default(ChangeType))
                {
                    change.Attributes["data-change-type"] = change.ChangeType.ToString();
                }
            }
        }
    }
}
