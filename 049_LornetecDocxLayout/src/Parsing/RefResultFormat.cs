using System.Collections.Immutable;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

using Lornetec.Docx.Layout.Model;

using M = Lornetec.Docx.Layout.Model;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// The SEQ/REF/TOC observation methodology of one result text.
/// Apply rewrites the cached result per this methodology's formatting
/// model so the layout size a resolver reports is the real measure of it.
/// </summary>
internal abstract record RefResultFormat : IEquatable<RefResultFormat>
{
    /// <summary>The plain resolvers' methodology (REF/TOC): one font for
    /// the whole text; measured height is the layout size, so any change
    /// is real.</summary>
    public static readonly RefResultFormat Source = new SourceFormat();

    /// <summary>Rewrites the cached result's content per this
    /// methodology's formatting model.</summary>
    public abstract void Apply(IReadOnlyList<OpenXmlElement> paragraphs);

    /// <summary>A REF result's run boundaries follow the target's
    /// formatting, identical in any paragraph, so re-entries with equal
    /// inputs share the cached value.</summary>
    public virtual bool FreshByTextAlone => true;

    /// <summary>The font of each run unit of cached <c>result</c>,
    /// consecutive equal fonts collapsed - the merge layout's characters.</summary>
    internal static List<W.RunProperties?> TokenFormatsOf(
        IEnumerable<OpenXmlElement> cached)
    {
        // One entry is added per segment of each unit, but only when its run's font differs from
        // the last entry, so consecutive equal fonts collapse to one.
        var formats = new List<W.RunProperties?>();

        // Each unit span is applied to every Text descendant of the run; the spans come from a run
        // with exactly one Text, as Units requires.
        foreach (var child in cached.SelectMany(e => e.Descendants<Run>()))
            foreach (var (begin, end, _) in Units(child))
                foreach (var unit in child.Descendants<Text>())
                    foreach (var _ in TextMeasurer.SegmentsOf(unit.Text![begin..end]))
                        if (formats.Count == 0
                            || ! DisplayRunFont
                                .Equivalent(formats[^1], child))
                            formats.Add(child.RunProperties);

        return formats;
    }

    /// <summary>The tokenization result text layout uses; any change
    /// here must change with it.</summary>
    internal static string Signature(
        IEnumerable<OpenXmlElement> content)
    {
        var signature = new System.Text.StringBuilder();

        foreach (var child in content.SelectMany(e => e.Descendants<Run>()))
            foreach (var (begin, end, kind) in Units(child))
            {
                // Single throws when a run holds zero or several Text elements, so every run
                // passed here must carry exactly one.
                var text = child.Descendants<Text>()
                    .Single().Text;

                // The class sits in the high bits and the span length in the low 16; a unit of
                // length 3 and class Other (3) becomes char 0x30003, which the cast truncates to
                // 0x0003, so the class bits do not survive the cast.
                signature.Append((char) ((int) kind << 16
                    | (end - begin)));
                // The unit's own text follows its length marker, so two inputs that tokenize
                // differently yield different signatures.
                signature.Append(text, begin, end - begin);
            }

        return signature.ToString();
    }

    /// <summary>Carries the cached run's formatting to its replacement.</summary>
    private static void ReplaceProperties(
        Run run, W.RunProperties? properties)
    {
        // Existing properties are removed before the clone is prepended, so a run never ends with
        // two rPr elements.
        if (run.RunProperties is not null)
            run.RunProperties.Remove();

        if (properties is not null)
            run.PrependChild((W.RunProperties) properties.CloneNode(true));
    }

    /// <summary>The render-unit spans of one result child: exact spans of
    /// the Unicode <see cref="TextMeasurer"/> segmenter (atomic Latin
    /// words, per-codepoint Han, per-whitespace space runs) over
    /// single-kind slices of the child's text.</summary>
    private static IEnumerable<(int Begin, int End, TokenClass Kind)> Units(
        OpenXmlElement child)
    {
        var text = child.Descendants<Text>().Single().Text!;

        var begin = 0;

        // Each step starts at the end of the previous unit, so the units cover the text without
        // gaps or overlaps.
        for (; begin < text.Length;)
        {
            var value = char.ConvertToUtf32(text, begin);

            (int Begin, int End, TokenClass Kind) unit;

            // A supplementary codepoint spans two chars and is always classed Other, never Han or
            // space.
            if (value > 0xFFFF)
                unit = (begin,
                    tightened(begin + 2, TokenClass.Other), TokenClass.Other);
            else
                unit = (begin,
                    tightened(charEnd(begin + 1), ClassOf(text, begin)),
                    ClassOf(text, begin));

            yield return unit;
            begin = unit.End;
        }

        // Advances past a trailing low surrogate so a span never splits a surrogate pair.
        int charEnd(int end) =>
            end + (end < text.Length && char.IsLowSurrogate(text[end]) ? 1 : 0);

        int tightened(int end, TokenClass kind)
        {
            while (end < text.Length
                && ClassOf(text, end) == kind)
            {
                var wider = charEnd(end + 1);

                // The span is widened only while the segmenter still sees one segment; once it
                // would yield two, the unit ends at the current boundary.
                if (TextMeasurer.SegmentsOf(text[begin..wider]).Count() > 1)
                    break;

                end = wider;
            }

            return end;
        }
    }

    /// <summary>The segmenter's own partition: Han joins its class, every
    /// other non-space codepoint is atomic.</summary>
    private static TokenClass ClassOf(string text, int index) =>
        char.IsWhiteSpace(text[index]) ? TokenClass.Space
        : TextMeasurer.IsHan(text, index) ? TokenClass.Word
        : TokenClass.Other;

    private sealed record SourceFormat : RefResultFormat
    {
        /// <summary>
        /// The plain methodology leaves the cached result exactly as it is.
        /// </summary>
        public override void Apply(
            IReadOnlyList<OpenXmlElement> paragraphs)
        {
        }
    }

    /// <summary>
    /// The MERGEFORMAT observation methodology: the resolver displays the
    /// cached value one run per token at that token's character format.
    /// The redistribution preserves only the run <b>sequence</b>: text
    /// unchanged, each token's format copied; tokens beyond the known
    /// formats keep their own run's formatting.
    /// </summary>
    public sealed record MergeFormat(
        IReadOnlyList<W.RunProperties?> TokenFormats)
        : RefResultFormat
    {
        /// <summary>A REF result's run boundaries follow the target's
        /// formatting, identical in any paragraph, so re-entries with equal
        /// inputs share the cached value.</summary>
        public override bool FreshByTextAlone => true;

        public override void Apply(IReadOnlyList<OpenXmlElement> paragraphs)
        {
            // Tokens are numbered across all paragraphs in document order, so the Nth unit of the
            // whole result takes the Nth known format.
            var assigned = new List<(OpenXmlElement Element, int Start, int Length, int Token)>();
            var token = 0;

            foreach (var paragraph in paragraphs)
                foreach (var child in paragraph.Descendants<Run>().ToArray())
                {
                    // Runs without text, such as tabs or breaks alone, take no token and are left
                    // in place.
                    if (!child.Elements<Text>().Any())
                        continue;

                    // A run holding anything but rPr and one Text cannot be split by text offset,
                    // so the whole rewrite is refused before any run is changed.
                    if (child.ChildElements.Any(c => c is not (RunProperties or Text))
                        || child.Elements<Text>().Count() > 1)
                        throw new DimensionLayoutException(
                            DimensionLayoutIssue.OPERATOR_UNHANDLED);

                    foreach (var (begin, end, _) in Units(child))
                        assigned.Add((child, begin, end - begin, token++));
                }

            // Rewriting happens after every token is assigned, since Rewrite removes runs the
            // enumeration would still visit.
            foreach (var run in assigned.Select(a => a.Element).Distinct().ToArray())
                Rewrite((W.Run) run, assigned);
        }

        /// <summary>Rewrites one run into one fresh run per assigned token:
        /// text unchanged, the token's format copied.</summary>
        private void Rewrite(W.Run run,
            List<(OpenXmlElement Element, int Start, int Length, int Token)> assigned)
        {
            var text = run.Descendants<Text>().Single().Text;

            // Tokens past the end of TokenFormats get null and keep the original run's formatting.
            int? FormatOf(int token) =>
                token < TokenFormats.Count ? token : null;

            foreach (var (_, start, length, token) in assigned.Where(a => a.Element == run))
            {
                // Each fresh run is inserted before the original, so the tokens stay in their
                // original order.
                var fresh = StartRun(run.Parent!, run, run.RunProperties, FormatOf(token));

                fresh.AppendChild(new Text(text.Substring(start, length))
                {
                    Space = SpaceProcessingModeValues.Preserve,
                });
            }

            // The original is removed only after all its tokens have been placed before it.
            run.Remove();
        }

        /// <summary>Mints an empty run ahead of <paramref name="original"/>
        /// carrying its formatting, then the token's own format.</summary>
        private W.Run StartRun(OpenXmlElement parent, W.Run original,
            W.RunProperties? source, int? format)
        {
            // A shallow clone keeps the run's attributes but none of its children, so only the new
            // rPr and Text are added.
            var run = (W.Run) original.CloneNode(false);

            ReplaceProperties(run, source);
            SetProperties(run, format);
            parent.InsertBefore(run, original);

            return run;
        }

        private void SetProperties(W.Run run, int? format)
        {
            if (format is not { } index)
                return;

            ReplaceProperties(run, TokenFormats[index]);
        }
    }

    /// <summary>A run's CharFormat; its promise is its wire output, the
    /// canonical serialized rPr.</summary>
    public sealed record CharFormat(W.RunProperties? Properties)
        : RefResultFormat
    {
        public override void Apply(IReadOnlyList<OpenXmlElement> paragraphs)
        {
            foreach (var paragraph in paragraphs)
                foreach (var run in paragraph.Descendants<Run>().ToArray())
                    ReplaceProperties(run, Properties);
        }
    }

    private enum TokenClass
    {
        None,
        Word,
        Space,
        Other,
    }
}
