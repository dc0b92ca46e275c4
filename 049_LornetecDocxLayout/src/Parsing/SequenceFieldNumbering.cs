using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Assigns the number to WordprocessingML <c>SEQ</c> fields. <see cref="Number"/> walks the
/// body once in reading order, counts every identifier separately and records the value
/// against the field's begin element, where <see cref="ValueOf"/> finds it. Fields outside
/// the main document (headers, footers, notes) get <see cref="MainDocumentOnlyError"/>.
/// </summary>
internal static class SequenceFieldNumbering
{
    /// <summary>The result Word shows for a SEQ field outside the main document.</summary>
    internal const string MainDocumentOnlyError = "Error! Main Document Only.";

    /// <summary>
    /// Keyed by element reference; an entry does not keep its element alive and goes when the
    /// element is collected.
    /// </summary>
    private static readonly ConditionalWeakTable<OpenXmlElement, SequenceValue> Values = new();

    /// <summary>The markup-compatibility namespace; its fallbacks are not walked.</summary>
    private const string MarkupCompatibilityNamespace = "http://schemas.openxmlformats.org/markup-compatibility/2006";

    /// <summary>
    /// The value computed for the field whose begin element is <paramref name="fieldStart"/>,
    /// or <c>null</c> when none was computed. Keys are compared by reference.
    /// </summary>
    internal static SequenceValue ValueOf(OpenXmlElement fieldStart)
        => Values.TryGetValue(fieldStart, out var value) ? value : null;

    /// <summary>
    /// Carries the value of <paramref name="original"/> over to its <paramref name="copy"/>.
    /// </summary>
    internal static void Inherit(OpenXmlElement original, OpenXmlElement copy)
    {
        // Add throws on an existing key, so any earlier value of the copy is removed first.
        if (Values.TryGetValue(original, out var value)) { Values.Remove(copy); Values.Add(copy, value); }
    }

    /// <summary>
    /// Walks <paramref name="body"/> in reading order and numbers every SEQ field, then marks
    /// the SEQ fields of headers, footers, footnotes and endnotes with the main-document-only
    /// error. A body with no SEQ markup is not walked at all.
    /// </summary>
    /// <param name="main">The main document part.</param>
    /// <param name="body">The body whose SEQ fields are numbered.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void Number(MainDocumentPart main, Body body)
    {
        if (main is null || body is null || !MentionsSeq(body)) return;
        // One clock shared by headings and fields, so the \s check can tell whether a heading came
        // after a sequence last stepped.
        int events = 0;
        // With no styles part no paragraph has a level, so \s never resets.
        var outline = new OutlineLevels(main.StyleDefinitionsPart?.Styles);
        // Index is outline level minus one; 0 means no such heading yet.
        var lastHeading = new int[9];
        var counters = new Dictionary<string, Counter>();
        Action<Paragraph> onParagraph = paragraph =>
        {
            int? level = outline.LevelOf(paragraph);
            if (level is int i) lastHeading[i - 1] = ++events;
        };
        // Every field takes a tick, including those later skipped for lacking an identifier.
        foreach (var seq in Fields(body, onParagraph)) Evaluate(seq, counters, lastHeading, ++events);
        var stories = main.HeaderParts.Select<HeaderPart, OpenXmlElement>(p => p.Header)
            .Concat(main.FooterParts.Select<FooterPart, OpenXmlElement>(p => p.Footer))
            .Append(main.FootnotesPart?.Footnotes)
            .Append(main.EndnotesPart?.Endnotes);
        // Runs after the body so the error overwrites any value a story element already had.
        foreach (var story in stories)
            if (story is not null)
                foreach (var seq in Fields(story, _ => { }))
                    Values.AddOrUpdate(seq.Start, new SequenceValue(0, MainDocumentOnlyError));
    }

    /// <summary>
    /// A substring test used only as a filter; the walk decides what is really a SEQ field.
    /// </summary>
    private static bool MentionsSeq(OpenXmlElement root)
        => root.Descendants<FieldCode>().Any(c => c.Text?.Contains("SEQ", StringComparison.OrdinalIgnoreCase) == true)
        || root.Descendants<SimpleField>().Any(f => f.Instruction?.Value?.Contains("SEQ", StringComparison.OrdinalIgnoreCase) == true);

    /// <summary>
    /// Steps the counter of the field's identifier and records the rendered value.
    /// <c>\r</c> sets the counter, <c>\c</c> repeats it, <c>\s</c> restarts it after a
    /// heading at the given level or above, <c>\h</c> hides the result and <c>\*</c>
    /// chooses the number format.
    /// </summary>
    private static void Evaluate(SeqField field, Dictionary<string, Counter> counters, int[] lastHeading, int now)
    {
        string identifier = field.Identifier;
        if (identifier is null) return;
        var counter = counters.TryGetValue(identifier, out var c) ? c : counters[identifier] = new();
        // A deleted field works on a copy of the counter, so it still shows a number but leaves
        // the live sequence alone: fields 1, deleted, next read 1, 2, 2.
        if (field.Deleted) counter = new Counter { Value = counter.Value, LastEvent = counter.LastEvent };
        string format = null;
        bool keepStored = false;
        bool repeat = false;
        bool hidden = false;
        int? reset = null;
        int headingLevel = 0;
        // Tokens 0 and 1 are SEQ and the identifier; switches start at 2.
        for (int index = 2; index < field.Tokens.Count; index++)
        {
            string token = field.Tokens[index];
            // Bare words such as bookmark names are skipped; switch letters are case-insensitive.
            if (token.Length < 2 || token[0] != '\\') continue;
            string next = index + 1 < field.Tokens.Count ? field.Tokens[index + 1] : null;
            switch (char.ToLowerInvariant(token[1]))
            {
                // An \r with no integer after it is ignored; a later \r overrides an earlier one.
                case 'r' when next is not null && int.TryParse(next, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value):
                    reset = value; break;
                case 's' when next is not null && int.TryParse(next, NumberStyles.Integer, CultureInfo.InvariantCulture, out int level):
                    headingLevel = level; break;
                case 'c':
                    repeat = true; break;
                case 'h':
                    hidden = true; break;
                case '*' when next is not null:
                    format = MergeFormat(format, next, ref keepStored); break;
            }
        }
        // \s n zeroes the counter when any heading at levels 1 to n came after this identifier
        // last stepped; n of 0 or below never resets, and levels above 9 are capped.
        for (int i = 0; i < headingLevel && i < lastHeading.Length; i++)
            if (lastHeading[i] > counter.LastEvent) counter.Value = 0;
        // \r beats \c; \c before any earlier field repeats 0.
        int number = reset ?? (repeat ? counter.Value : counter.Value + 1);
        counter.Value = number;
        counter.LastEvent = now;
        // A hidden field still steps the counter; only the shown text is empty.
        string rendered = hidden
            ? string.Empty
            : keepStored && field.Stored is not null
                ? field.Stored
                : Format(number, format) ?? number.ToString(CultureInfo.InvariantCulture);
        Values.AddOrUpdate(field.Start, new SequenceValue(number, rendered));
    }

    /// <summary>
    /// Folds one <c>\*</c> argument into the format chosen so far. <c>MERGEFORMAT</c> and
    /// <c>CHARFORMAT</c> only concern formatting; a format that cannot be rendered keeps the
    /// stored result.
    /// </summary>
    private static string MergeFormat(string current, string argument, ref bool keepStored)
    {
        if (argument.Equals("MERGEFORMAT", StringComparison.OrdinalIgnoreCase)
            || argument.Equals("CHARFORMAT", StringComparison.OrdinalIgnoreCase))
            return current;
        // Probes with 1 to learn whether the format is known; the last \* that is not MERGEFORMAT
        // or CHARFORMAT wins.
        if (Format(1, argument) is null) keepStored = true;
        return argument;
    }

    /// <summary>
    /// Renders <paramref name="value"/> in an ARABIC, ALPHABETIC or ROMAN format, lower case
    /// when the format name starts in lower case; <c>null</c> for any other format.
    /// </summary>
    private static string Format(int value, string format)
    {
        if (string.IsNullOrEmpty(format)) return null;
        // Only the first letter sets the case, so "roman" is lower case while "Roman" and "ROMAN"
        // are upper.
        bool lower = char.IsLower(format[0]);
        switch (format.ToUpperInvariant())
        {
            case "ARABIC":
                return value.ToString(CultureInfo.InvariantCulture);
            case "ALPHABETIC":
                // Zero and negative values are shown as plain digits.
                if (value <= 0) return value.ToString(CultureInfo.InvariantCulture);
                // The letter repeats once per full pass of the alphabet: 27 gives "AA", 28 gives
                // "BB", 53 gives "AAA".
                string letters = new("ABCDEFGHIJKLMNOPQRSTUVWXYZ"[(value - 1) % 26], (value - 1) / 26 + 1);
                return lower ? letters.ToLowerInvariant() : letters;
            case "ROMAN":
                if (value <= 0) return value.ToString(CultureInfo.InvariantCulture);
                var roman = new StringBuilder();
                int rest = value;
                // Greedy subtractive pairs: 1994 gives MCMXCIV; values of 4000 and up repeat M.
                foreach (var (amount, numeral) in new[]
                {
                    (1000, "M"), (900, "CM"), (500, "D"), (400, "CD"), (100, "C"), (90, "XC"),
                    (50, "L"), (40, "XL"), (10, "X"), (9, "IX"), (5, "V"), (4, "IV"), (1, "I"),
                })
                    for (; rest >= amount; rest -= amount) roman.Append(numeral);
                return lower ? roman.ToString().ToLowerInvariant() : roman.ToString();
            default:
                return null;
        }
    }

    /// <summary>
    /// The SEQ fields under <paramref name="root"/> in reading order, simple and complex,
    /// reporting every paragraph to <paramref name="onParagraph"/> as it is reached.
    /// </summary>
    private static IEnumerable<SeqField> Fields(OpenXmlElement root, Action<Paragraph> onParagraph)
    {
        var open = new Stack<OpenField>();
        foreach (var element in Walk(root))
        {
            switch (element)
            {
                case Paragraph paragraph:
                    onParagraph(paragraph);
                    break;
                case SimpleField simple when simple.Instruction?.Value is { } instruction:
                    var simpleTokens = instruction.Split(Array.Empty<char>(), StringSplitOptions.RemoveEmptyEntries).ToList();
                    // SEQ must be the first word of the instruction.
                    if (simpleTokens is [var simpleName, ..] && simpleName.Equals("SEQ", StringComparison.OrdinalIgnoreCase))
                        yield return new SeqField(simple, simpleTokens,
                            string.Concat(simple.Descendants<Text>().Select(t => t.Text)), IsDeleted(simple));
                    break;
                case FieldChar begin when begin.FieldCharType?.Value == FieldCharValues.Begin:
                    // Whether a complex field is deleted is read from its begin element only.
                    open.Push(new OpenField(begin, IsDeleted(begin)));
                    break;
                case FieldChar separate when separate.FieldCharType?.Value == FieldCharValues.Separate:
                    // After separate, field codes are ignored and text goes to the stored result.
                    if (open.Count > 0) open.Peek().InResult = true;
                    break;
                case FieldChar end when end.FieldCharType?.Value == FieldCharValues.End:
                    // An end with no open begin is ignored.
                    if (open.Count == 0) break;
                    var ended = open.Pop();
                    var tokens = ended.Instruction.ToString().Split(Array.Empty<char>(), StringSplitOptions.RemoveEmptyEntries).ToList();
                    // Complex fields are yielded when their end is reached, so a SEQ nested in
                    // another field's result is numbered before the field that encloses it.
                    if (tokens is [var name, ..] && name.Equals("SEQ", StringComparison.OrdinalIgnoreCase))
                        yield return new SeqField(ended.Start, tokens, ended.InResult ? ended.Stored.ToString() : null, ended.Deleted);
                    break;
                // Codes and text always go to the innermost open field, so a nested field's text
                // never reaches the outer one.
                case FieldCode code when open.Count > 0 && !open.Peek().InResult:
                    open.Peek().Instruction.Append(code.Text);
                    break;
                case DeletedFieldCode deletedCode when open.Count > 0 && !open.Peek().InResult:
                    open.Peek().Instruction.Append(deletedCode.Text);
                    break;
                case Text text when open.Count > 0 && open.Peek().InResult:
                    open.Peek().Stored.Append(text.Text);
                    break;
                case DeletedText deletedText when open.Count > 0 && open.Peek().InResult:
                    open.Peek().Stored.Append(deletedText.Text);
                    break;
            }
        }
    }

    /// <summary>
    /// Every element under <paramref name="root"/>, itself included, depth first in document
    /// order; markup-compatibility fallbacks are skipped so their content is not seen twice.
    /// </summary>
    private static IEnumerable<OpenXmlElement> Walk(OpenXmlElement root)
    {
        var pending = new Stack<OpenXmlElement>();
        pending.Push(root);
        while (pending.Count > 0)
        {
            var element = pending.Pop();
            yield return element;
            // Children are pushed last to first so they pop in document order; the explicit stack
            // keeps deep nesting off the call stack.
            for (var child = element.LastChild; child is not null; child = child.PreviousSibling())
                if (!(child.NamespaceUri == MarkupCompatibilityNamespace && child.LocalName == "Fallback"))
                    pending.Push(child);
        }
    }

    /// <summary>
    /// Deleted means inside a w:del or w:moveFrom run container at any depth.
    /// </summary>
    private static bool IsDeleted(OpenXmlElement element)
        => element.Ancestors().Any(a => a is DeletedRun or MoveFromRun);

    private sealed class Counter
    {
        public int Value;
        public int LastEvent;
    }

    /// <summary>
    /// One SEQ field gathered by <see cref="Fields"/> during the walk.
    /// </summary>
    /// <param name="Start">The field's begin element (or the simple field); the key of its
    /// value.</param>
    /// <param name="Tokens">The whitespace-split instruction; <c>Tokens[1]</c> is the
    /// identifier, switches follow.</param>
    /// <param name="Stored">The cached result between the <c>separate</c> and <c>end</c>
    /// markers; <c>null</c> for a field with no separate.</param>
    /// <param name="Deleted">Whether the field lies in deleted text.</param>
    private sealed record SeqField(OpenXmlElement Start, List<string> Tokens, string Stored, bool Deleted)
    {
        /// <summary>
        /// Null for fewer than two tokens; Evaluate then records nothing.
        /// </summary>
        public string Identifier => Tokens is [_, { Length: > 0 } id, ..] ? id : null;

        // OpenXmlElement hashes by reference, which the Start key wants.
        public override int GetHashCode() => Start.GetHashCode();
    }

    /// <summary>
    /// A begin awaiting its <c>w:fldChar end</c>, gathering the instruction then the
    /// separate-to-end result.
    /// </summary>
    private sealed class OpenField(OpenXmlElement start, bool deleted)
    {
        public OpenXmlElement Start { get; } = start;
        /// <summary>Whether the begin lies in deleted text.</summary>
        public bool Deleted { get; } = deleted;
        public StringBuilder Instruction { get; } = new();
        public StringBuilder Stored { get; } = new();
        public bool InResult { get; set; }
    }

    /// <summary>
    /// A paragraph's outline level (1–9) from the style its paragraph style id names, else
    /// from the default paragraph style, following <c>basedOn</c> chains. Direct formatting
    /// is treated as absent.
    /// </summary>
    private sealed class OutlineLevels(Styles part)
    {
        private readonly Dictionary<string, Style> styles = part?.Styles();
        private readonly string defaultStyle = part?.DefaultParagraphStyle();
        private readonly Dictionary<string, int?> resolved = [];

        /// <summary>
        /// A paragraph with no style id takes the default paragraph style.
        /// </summary>
        public int? LevelOf(Paragraph paragraph)
            => StyleLevel(paragraph.ParagraphProperties?.ParagraphStyleId?.Val?.Value ?? defaultStyle, 0);

        private int? StyleLevel(string id, int depth)
        {
            // The depth cap bounds long basedOn chains.
            if (string.IsNullOrEmpty(id) || styles is null || ++depth > 32) return null;
            if (resolved.TryGetValue(id, out var level)) return level;
            resolved[id] = null; // break self-referential cycles before descending
            Style style = styles.GetValueOrDefault(id);
            // An id with no style stays cached as having no level.
            if (style is null) return null;
            level = Level(style.StyleParagraphProperties?.OutlineLevel)
                ?? StyleLevel(style.BasedOn?.Val?.Value, depth);
            return (resolved[id] = level);
        }

        /// <summary>
        /// Stored values 0 to 8 become levels 1 to 9; 9 and anything out of range, negatives
        /// included through the uint cast, mean no level.
        /// </summary>
        private static int? Level(OutlineLevel outline) => outline?.Val is { } v && (uint)v.Value < 9 ? v.Value + 1 : null;
    }
}
