using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Docx.Model.Content;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Text;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering
{
    /// <summary>
    /// Composes one departure column's resolved cell content. The whole-cell data field
    /// replaces to rich formatted blocks; literal text beside a token is substituted inline;
    /// within a cell, a block-layout field becomes whole standalone paragraphs in place,
    /// not a nested table - see <see cref="DocxDepartureValues"/>.
    /// </summary>
    internal static class DeparturesCellComposer
    {
        /// <summary>
        /// Resolves one departure's template cell: a lone rich field whole, else inline-field
        /// runs in order plus, for each block-layout field, whole paragraphs in
        /// place. The fill composition seam - see <see cref="DepartureFillGroup"/>.
        /// </summary>
        public static List<Paragraph> Compose(IReadOnlyList<TemplateSegment> segments, DocxDeparture departure,
            int number)
        {
            // A cell that is one Rich field and nothing else is replaced by that field's
            // paragraphs whole, skipping all inline composition and the number.
            var lone = LoneRichField(segments);
            if (lone != null)
            {
                return DocxDepartureValues.Rich(lone.Id, departure).ToList();
            }
            var paragraphs = new List<Paragraph>();
            foreach (var group in Partition(segments))
            {
                switch (group)
                {
                    case DepartureFillGroup.Inline inline:
                    {
                        var paragraph = new Paragraph(ComposeInline(inline.Segments, departure, number));
                        // An inline run whose text came out as only its own literals means every
                        // token resolved empty; dropping it avoids a cell line holding just wrap
                        // such as "()".
                        if (!IsBareDecoration(inline.Segments, PlainText(paragraph)))
                        {
                            paragraphs.Add(paragraph);
                        }
                        break;
                    }
                    case DepartureFillGroup.Block field:
                        // Block fields add their paragraphs directly, so an empty value adds
                        // nothing and leaves no blank line.
                        paragraphs.AddRange(DocxDepartureValues.Rich(field.Field.Id, departure));
                        break;
                }
            }
            return paragraphs;
        }

        /// <summary>
        /// Whether a resolved composition is literal-wrap decoration around an empty field:
        /// the segments hold a token and the composed text is exactly the concatenation of
        /// their literals, so nothing but the wrap (parentheses, punctuation) is left.
        /// </summary>
        public static bool IsBareDecoration(IReadOnlyList<TemplateSegment> segments, string composedText)
        {
            if (segments.Any(x => x is TemplateSegment.Token))
            {
                // Only tokens are checked for an empty result: if a token produced the same text
                // as a literal, the run is still treated as bare. A run with no literals and empty
                // tokens compares equal to "" and is dropped.
                return composedText == string.Concat(segments.OfType<TemplateSegment.Literal>()
                    .Select(x => x.Text));
            }
            // A run of only literals is fixed template text and is always kept.
            return false;
        }

        private static string PlainText(Paragraph paragraph) =>
            string.Concat(paragraph.Descendants<Text>().Select(t => t.Value));

        /// <summary>
        /// Whether the cell is exactly one data field (literal whitespace between tokens
        /// allowed) - the discriminator between block replacement and inline substitution.
        /// Only a Rich field's lone cell takes the whole-cell replacement path; a lone Paragraph
        /// field stays inline substitution.
        /// </summary>
        public static DepartureField? LoneRichField(IReadOnlyList<TemplateSegment> segments)
        {
            var field = LoneField(segments);
            // A lone field of another kind returns null here, so the cell goes through Partition
            // and inline substitution.
            return field?.Kind == DepartureFieldKind.Rich ? field : null;
        }

        /// <summary>
        /// The lone data-field Token in the cell, or null when the cell is not exactly one data-field Token (literal whitespace between tokens allowed).
        /// </summary>
        public static DepartureField? LoneField(IReadOnlyList<TemplateSegment> segments)
        {
            // Whitespace-only literals are ignored so "{a} " still counts as a lone field; an
            // empty-text literal is ignored too.
            var content = segments.Where(x => x is not TemplateSegment.Literal literal
                || !string.IsNullOrWhiteSpace(literal.Text)).ToList();
            // Also null when the single token is not a known data field.
            return content is [TemplateSegment.Token token]
                ? DepartureFields.DataField(token.Id)
                : null;
        }

        /// <summary>
        /// The fill's entries in template order, partitioned into maximal inline runs and
        /// standalone block-field paragraphs - one group per Inline, one per block-layout
        /// field, exactly the groups <see cref="Compose"/> turns into composed paragraphs.
        /// </summary>
        public static IReadOnlyList<DepartureFillGroup> Partition(IReadOnlyList<TemplateSegment> segments) =>
            segments
                .GroupAdjacentBy(IsBlockField)
                .SelectMany(group => !group.Key
                    ? Inline(group.ToList())
                    : group.Select(segment => new DepartureFillGroup.Block(BlockField(segment))))
                .ToList();

        /// <summary>
        /// The inline run's single renderable group, or nothing when the run is whitespace-only (see <see cref="IsRenderable"/>).
        /// </summary>
        private static IEnumerable<DepartureFillGroup> Inline(IReadOnlyList<TemplateSegment> segments) =>
            IsRenderable(segments) ? [new DepartureFillGroup.Inline(segments)] : [];

        /// <summary>
        /// Unknown tokens are not block fields, so they stay in inline runs and come out as braced
        /// text.
        /// </summary>
        private static bool IsBlockField(TemplateSegment segment) =>
            segment is TemplateSegment.Token token
            && DepartureFields.DataById.TryGetValue(token.Id, out var field)
            && field.Layout == DepartureLayout.Block;

        private static DepartureField BlockField(TemplateSegment segment) =>
            DepartureFields.DataById[((TemplateSegment.Token)segment).Id];

        /// <summary>
        /// Whether an inline run earns a paragraph: it holds a token or a non-blank literal.
        /// A whitespace wrapper between two block-layout fields partitions into its own
        /// inline run and would otherwise compose into a blank paragraph.
        /// </summary>
        public static bool IsRenderable(IReadOnlyList<TemplateSegment> segments)
        {
            return segments.Any(s => s is TemplateSegment.Token
                || (s is TemplateSegment.Literal literal && !string.IsNullOrWhiteSpace(literal.Text)));
        }

        /// <summary>
        /// Composes an inline run's substituted paragraph contents: literal text runs
        /// reappearing verbatim; token scalar output; token rich output as the inline
        /// flattening of its blocks (block content in an inline position - see
        /// <see cref="DocxDepartureValues.Rich"/>); unknown tokens as their literal braced
        /// text for late binding.
        /// </summary>
        public static IReadOnlyList<IParagraphContent> ComposeInline(
            IReadOnlyList<TemplateSegment> segments, DocxDeparture departure, int number)
        {
            var contents = new List<IParagraphContent>();
            foreach (var segment in segments)
            {
                switch (segment)
                {
                    case TemplateSegment.Literal literal:
                        // Empty literals add no run, so no empty Text element is emitted.
                        if (literal.Text.Length > 0)
                        {
                            contents.Add(new Text(literal.Text));
                        }
                        break;
                    // The when clause lets unknown ids fall through to the braced-text case below.
                    case TemplateSegment.Token { Id: var id } when DepartureFields.DataById.TryGetValue(id, out var entry):
                        contents.AddRange(InlineValue(entry, departure, number));
                        break;
                    case TemplateSegment.Token token:
                        // The braces are restored so a later stage can still bind this token.
                        contents.Add(new Text("{" + token.Id + "}"));
                        break;
                }
            }
            return contents;
        }

        private static IEnumerable<IParagraphContent> InlineValue(DepartureField entry, DocxDeparture departure,
            int number)
        {
            if (entry.Scalar is { } scalar)
            {
                // A scalar field wins over its kind; the rich path is not tried.
                return [new Text(scalar(DocxDepartureValues.Summary(departure, number)))];
            }
            return entry.Kind == DepartureFieldKind.Rich
                ? DocxDepartureValues.Rich(entry.Id, departure)
                    .SelectMany(paragraph => paragraph.Elements<IParagraphContent>())
                    .Select(content => (IParagraphContent)content.Clone())
                : Array.Empty<IParagraphContent>();
        }
    }
}
