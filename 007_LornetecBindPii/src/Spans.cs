using System.Text.RegularExpressions;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Pii;

internal static class Spans
{
    /// <summary>
    /// Without ECMAScript mode, \d also matches non-ASCII decimal digits, so the location check and
    /// phone digit counts include them.
    /// </summary>
    private static readonly Regex Digits = new(
        @"\d", RegexOptions.CultureInvariant);

    // A gap a place may span: spaces, a comma, or one line break or blank line.
    private static readonly Regex SegmentPrefix = new(
        @"^[ \t]*(?:,|\r?\n(?:[ \t]*\r?\n)?)?[ \t]*\z", RegexOptions.CultureInvariant);
    /// <summary>
    /// All labels except person and location join only across spaces or tabs on the same line.
    /// </summary>
    private static readonly Regex MapSegmentPrefix = new(@"^[ \t]*\z", RegexOptions.CultureInvariant);

    // Gaps a person's name may span.
    private static readonly Regex Blank = new(@"^[ \t]+\z", RegexOptions.CultureInvariant);
    /// <summary>
    /// A gap of a full stop followed by blanks joins only when the first part ends in an initial or
    /// a title.
    /// </summary>
    private static readonly Regex Initial = new(@"^\.[ \t]+\z", RegexOptions.CultureInvariant);

    // A first part that ends in an initial or a title.
    private static readonly Regex PersonName = new(
        @"(?:^|\s)(?:\p{L}(?:\.\p{L})*|Mr|Mrs|Ms|Miss|Dr|Prof|Professor|Sir|Dame|Rev|Reverend|Hon|Honourable)\z",
        RegexOptions.CultureInvariant);

    // Names joined by "and" are split into separate mentions.
    private static readonly Regex And = new(@"\s+and\s+", RegexOptions.CultureInvariant);

    /// <summary>
    /// Turns the model's entities into whole-token spans on the page. Neighbouring
    /// mentions of one label are merged, persons are cut at blocks and split at
    /// "and", phone numbers are split at line breaks, and spans that fail their
    /// label's check are dropped.
    /// </summary>
    /// <param name="page">The page's text.</param>
    /// <param name="entities">The model's entities for the page.</param>
    /// <returns>The spans in character order. Empty when nothing survives.</returns>
    public static IReadOnlyList<PiiSpan> From(PageText page, IEnumerable<Entity> entities)
    {
        var text = page.Text;
        var blocks = Blocks.Of(text);
        var accepted = new List<(PiiLabel Label, int Start, int End, float Score)>();

        // Persons are cut at block edges before labelling, so a name running across two blocks
        // reaches the merge step as separate pieces and can only rejoin under the Person gap rule.
        foreach (var entity in entities.SelectMany(e => e.Type == "PERSON" ? Pieces(e, blocks) : [e]))
        {
            // The birth-word check uses the model's raw start, before snapping moves it.
            if (Decide(text, entity) is not { } label) continue;
            var (start, end) = Snap(text, entity.Start, entity.End);
            // Snapping can trim a span made only of punctuation, brackets or whitespace down to
            // nothing; such spans are skipped.
            if (end <= start) continue;

            if (accepted.Count > 0)
            {
                var previous = accepted[^1];
                // Merging needs the next span to start at or after the previous end. Spans that
                // overlap after snapping are never merged; they fall to the shared-token rule
                // below.
                if (previous.Label == label && previous.End <= start
                    && Join(text, label, previous.Start, previous.End, start))
                {
                    // A merged span keeps the lower of the two scores, so joining never raises
                    // confidence.
                    accepted[^1] = (label, previous.Start, end, Math.Min(previous.Score, entity.Score));
                    continue;
                }
            }

            // A shared token stays with the phrase already accepted.
            if (accepted.Count <= 0 || start >= accepted[^1].End)
            {
                accepted.Add((label, start, end, entity.Score));
            }
        }

        // Splitting and filtering run after merging, so the digit and name checks see each final
        // piece rather than the model's fragments.
        return accepted
            .SelectMany(span => span.Label switch
            {
                PiiLabel.Person => SplitAtAnd(page, span),
                PiiLabel.Email => DropCallout(text, span),
                PiiLabel.Phone => SplitAtLines(text, span),
                _ => [span],
            })
            .Where(span => span.Label != PiiLabel.Address || Digits.IsMatch(text.AsSpan(span.Start, span.End - span.Start)))
            .Where(span => span.Label != PiiLabel.Person || PersonNames.IsName(text.AsSpan(span.Start, span.End - span.Start)))
            .Select(span => new PiiSpan(page.Page, span.Start, span.End - span.Start, span.Label, span.Score))
            .ToList();
    }

    /// <summary>The entity cut into one piece per block it overlaps.</summary>
    private static IEnumerable<Entity> Pieces(Entity entity, IReadOnlyList<System.Range> blocks)
        => blocks
            .Select(p => entity with { Start = Math.Max(entity.Start, p.Start.Value), End = Math.Min(entity.End, p.End.Value) })
            .Where(e => e.Start < e.End);

    /// <summary>True when the bytes between two accepted spans mean one mention.</summary>
    private static bool Join(string text, PiiLabel label, int firstStart, int firstEnd, int nextStart) => label switch
    {
        // A name runs across spaces, an initial's full stop or a title, but never across a block.
        PiiLabel.Person => Blocks.Of(text.Substring(firstEnd, nextStart - firstEnd)).Count <= 1
            && (Blank.IsMatch(text.AsSpan(firstEnd, nextStart - firstEnd))
                || Initial.IsMatch(text.AsSpan(firstEnd, nextStart - firstEnd)) && PersonName.IsMatch(text.AsSpan(firstStart, firstEnd - firstStart))
                || PersonNames.IsTitle(text.AsSpan(firstStart, firstEnd - firstStart)) && text.AsSpan(firstEnd, nextStart - firstEnd).Trim().IsEmpty),

        PiiLabel.Address => SegmentPrefix.IsMatch(text.AsSpan(firstEnd, nextStart - firstEnd)),
        _ => MapSegmentPrefix.IsMatch(text.AsSpan(firstEnd, nextStart - firstEnd)),
    };

    /// <summary>The span, or nothing when its text is an e-mail callout.</summary>
    private static IEnumerable<(PiiLabel Label, int Start, int End, float Score)> DropCallout(
        string text, (PiiLabel Label, int Start, int End, float Score) span)
        => EmailCallout.Is(text.Substring(span.Start, span.End - span.Start)) ? [] : [span];

    /// <summary>
    /// A phone span split at its line breaks. One line, or two lines of which one
    /// holds fewer than seven digits, stay whole; otherwise each line with at least
    /// six digits becomes its own span.
    /// </summary>
    private static IEnumerable<(PiiLabel Label, int Start, int End, float Score)> SplitAtLines(
        string text, (PiiLabel Label, int Start, int End, float Score) span)
    {
        var lines = new List<(int Start, int End)>();
        var start = span.Start;
        var newline = text.IndexOf('\n', start, span.End - start);
        while (newline >= 0)
        {
            // A "\r" before the newline is removed by the whitespace trim.
            lines.Add(TrimWhitespace(text, start, newline));
            start = newline + 1;
            newline = text.IndexOf('\n', start, span.End - start);
        }

        lines.Add(TrimWhitespace(text, start, span.End));

        // Two lines where one has fewer than seven digits are kept as one number, for example
        // lines with 10 and 4 digits. A blank second line counts as 0 digits, so it also keeps the
        // span whole.
        if (lines.Count == 1 || lines.Count == 2 && lines.Any(line => CountDigits(text, line) < 7))
        {
            return [span];
        }

        // For lines with 11, 3 and 11 digits, the result is two spans, and the 3-digit line is
        // dropped.
        return lines
            .Where(line => CountDigits(text, line) >= 6)
            .Select(line => (span.Label, line.Start, line.End, span.Score));
    }

    private static int CountDigits(string text, (int Start, int End) line)
        => Digits.Count(text.AsSpan(line.Start, line.End - line.Start));

    private static (int Start, int End) TrimWhitespace(string text, int start, int end)
    {
        while (start < end && char.IsWhiteSpace(text[start])) start++;
        while (end > start && char.IsWhiteSpace(text[end - 1])) end--;
        return (start, end);
    }

    /// <summary>
    /// A person span split at each "and". A span the suppression rules already
    /// give a reason for stays whole.
    /// </summary>
    private static IEnumerable<(PiiLabel Label, int Start, int End, float Score)> SplitAtAnd(
        PageText page, (PiiLabel Label, int Start, int End, float Score) span)
    {
        var text = page.Text;
        // The suppression verdict is taken on the whole span, before any split.
        var verdict = SuppressionRules.Judge(page, new PiiSpan(page.Page, span.Start, span.End - span.Start, span.Label, span.Score));
        if (verdict.Reason is not null)
        {
            yield return span;
            yield break;
        }

        var start = span.Start;
        // Matching is limited to the span's end, and the start offset keeps match indexes in page
        // coordinates.
        foreach (Match match in And.Matches(text.Substring(0, span.End), span.Start))
        {
            yield return (span.Label, start, match.Index, span.Score);
            start = match.Index + match.Length;
        }

        yield return (span.Label, start, span.End, span.Score);
    }

    /// <summary>
    /// Widens the span to whole whitespace-separated tokens, then trims edge
    /// punctuation, a possessive 's and an unbalanced bracket or quote at either
    /// end until nothing changes.
    /// </summary>
    internal static (int Start, int End) Snap(string text, int start, int end)
    {
        // Widen to whole tokens.
        while (start > 0 && !char.IsWhiteSpace(text[start - 1])) start--;
        while (end < text.Length && !char.IsWhiteSpace(text[end])) end++;

        (int Start, int End) before;
        // Trims repeat until nothing changes, because one trim can expose another. For example,
        // "Smith's)" loses ")" on the first pass and "'s" on the second.
        do
        {
            before = (start, end);

            while (end > start && ".,;:!?-–—•*".Contains(text[end - 1]) || (end > start && char.IsWhiteSpace(text[end - 1]))) end--;
            while (end > start && "-–—•*".Contains(text[start]) || (end > start && char.IsWhiteSpace(text[start]))) start++;

            // A possessive 's isn't part of the mention.
            if (end - start >= 2 && (text[end - 1] == 'S' || text[end - 1] == 's')
                                 && (text[end - 2] == '\'' || text[end - 2] == '\u2019'))
            {
                end -= 2;
            }

            if (end > start)
            {
                // Both bracket strings are index-aligned, so the closer at position i pairs with
                // the opener at position i.
                var opener = ")]}\"'”’".IndexOf(text[end - 1]);
                // The search stops before the last character, so a closer is kept only when its
                // opener appears earlier in the span.
                if (opener >= 0 && text.IndexOf(@"([{""'“‘"[opener], start, end - start - 1) < 0) end--;
            }

            if (end > start)
            {
                var closer = @"([{""'“‘".IndexOf(text[start]);
                // A leading opener stays only if its closer appears later in the span.
                if (closer >= 0 && text.IndexOf(")]}\"'”’"[closer], start + 1, end - start - 1) < 0) start++;
            }
        }
        while ((start, end) != before);

        return (start, end);
    }

    /// <summary>The label for an entity's type, or null when it isn't kept.</summary>
    private static PiiLabel? Decide(string text, Entity entity) => entity.Type switch
    {
        "PERSON" => PiiLabel.Person,
        "LOCATION" => PiiLabel.Address,
        "EMAIL_ADDRESS" => PiiLabel.Email,
        "PHONE_NUMBER" => PiiLabel.Phone,

        // Only dates beside a birth word count.
        "DATE_TIME" when BirthContext.Beside(text, entity.Start) => PiiLabel.DateOfBirth,

        _ => null,
    };
}
