/*
 * Finds PII spans by running an ordered table of regex rules over a page's text. Kept dates of
 * birth need BirthContext.Beside to accept their position. Emails are dropped when EmailCallout.Is
 * flags the matched text. Each kept span scores 1.
 */
using System.Text.RegularExpressions;

namespace Lornetec.Bind.Text;

/// <summary>
/// Regex-based stand-in for a PII detector. Rules run in order; a match overlapping an earlier span is skipped,
/// dates count only beside birth context, and e-mail callouts are ignored.
/// </summary>
public sealed class StandInPiiModel : IPiiModel
{
    /// <summary>
    /// Order sets precedence: a span from an earlier rule blocks any overlapping later match. The
    /// two case-name rules take each party of "A v B" followed by a bracketed four-digit year
    /// separately, through lookahead and lookbehind, so "v" and the year stay outside the spans.
    /// </summary>
    static readonly (PiiLabel Label, Regex Rule)[] Rules =
    [
        (PiiLabel.Email, JsRegex.Create(@"[\w.+-]+@[\w-]+(?:\.[\w-]+)+")),
        (PiiLabel.Phone, JsRegex.Create(@"(?<![\w+])(?:\+\d{1,3} (?:\(0\))?|\(0\d\) |0)\d{2,4}(?: \d{3,6}){1,2}(?!\w)")),
        (PiiLabel.Phone, JsRegex.Create(@"(?<!\w)\d{2,3}(?: \d{3}){2,3}(?!\w)")),
        (PiiLabel.DateOfBirth, JsRegex.Create(@"\b(?:\d{1,2}/\d{1,2}/\d{4}|\d{1,2} (?:January|February|March|April|May|June|July|August|September|October|November|December) \d{4})\b")),
        (PiiLabel.Address, JsRegex.Create(@"\b\d+(?:/\d+)? (?:[A-Z][a-z]+ )+(?:Street|Road|Lane|Avenue|Parade|Close|Square|Way|Drive|Crescent|Terrace|Place)\b(?:, [A-Z][a-z]+(?: [A-Z][a-z]+)?(?: (?:[A-Z]{2,3} \d{4}|[A-Z]{1,2}\d{1,2}[A-Z]? \d[A-Z]{2}))?)?")),
        (PiiLabel.Person, JsRegex.Create(@"\b(?:Alice|Benjamin|Callum|Delphine|Olivia|Priya|Rowena) (?:[A-Z]\. )?[A-Z][a-z]+(?:-[A-Z][a-z]+)?\b")),
        (PiiLabel.Person, JsRegex.Create(@"\b[A-Z]\. [A-Z][a-z]+(?:-[A-Z][a-z]+)?\b")),
        (PiiLabel.Person, JsRegex.Create(@"\b(?:Mr|Mrs|Ms|Miss|Dr) (?:[A-Z]\. )?[A-Z][a-z]+(?:-[A-Z][a-z]+)?\b")),
        (PiiLabel.Person, JsRegex.Create(@"\b[A-Z][a-z]+(?:-[A-Z][a-z]+)?(?= v [A-Z][a-z]+(?:-[A-Z][a-z]+)? [[(]\d{4}[\])])")),
        (PiiLabel.Person, JsRegex.Create(@"(?<=\b[A-Z][a-z]+(?:-[A-Z][a-z]+)? v )[A-Z][a-z]+(?:-[A-Z][a-z]+)?(?= [[(]\d{4}[\])])")),
        (PiiLabel.Person, JsRegex.Create(@"(?<=\b(?:HHJ|Justice|Judge) )[A-Z][a-z]+(?:-[A-Z][a-z]+)?\b")),
    ];

    public IReadOnlyList<PiiSpan> Detect(PageText page, System.Threading.CancellationToken ct = default)
    {
        var text = page.Text;
        var spans = new List<PiiSpan>();

        foreach (var (label, rule) in Rules)
            foreach (Match m in rule.Matches(text))
            {
                var (start, end) = (m.Index, m.Index + m.Length);
                // The spans are treated as half-open, so touching spans such as [5,10) and [10,12)
                // do not overlap and both are kept.
                if (!spans.Any(s => start < s.End && s.Start < end))
                    if (label != PiiLabel.DateOfBirth || BirthContext.Beside(text, start))
                        if (label != PiiLabel.Email || !EmailCallout.Is(m.Value))
                            spans.Add(new(page.Page, start, m.Length, label, 1f));
            }

        // Rules append in rule order rather than position order, so the spans are sorted by start
        // here.
        return [.. spans.OrderBy(s => s.Start)];
    }
}
