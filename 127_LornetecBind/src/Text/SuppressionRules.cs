using System.Text.RegularExpressions;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>
/// Rules that demote a detected span which is PII-shaped but not a party's personal data: a
/// judge named by title, a name inside a case citation, a company or registration number, the
/// page's letterhead, or a signature block. The first rule that applies gives the reason; a span
/// no rule applies to is kept.
/// </summary>
public static class SuppressionRules
{
    // A judicial title directly before the name, or a judicial post-nominal directly after it.
    private static readonly Regex TitleBefore = JsRegex.Create(
        @"\b(?:(?:Lord|Lady) Justice|Justice|Judge|Magistrate|Registrar|Master|(?:His|Her|Your) Honour)[ \t]*\z",
        RegexOptions.IgnoreCase);
    private static readonly Regex TitleAfter = JsRegex.Create(@"^,?[ \t]*(?:CJ|LJ|JA|J|P)\b");

    // A case name ("Smith v Jones") with a year in brackets on the same line.
    private static readonly Regex Versus = JsRegex.Create(@"\bv\.?[ \t]");
    private static readonly Regex LawReportYear = JsRegex.Create(@"[\[(](?:1[89]|20)[0-9]{2}[\])]");

    // A registration-number label within the 16 characters before the span.
    private static readonly Regex BusinessLabel = JsRegex.Create(
        @"\b(?:ABN|ACN|ARBN|CRN|VAT|EIN|Company (?:No|Number)|Reg(?:istration)?\.? (?:No|Number))\.?:?[ \t]*\z",
        RegexOptions.IgnoreCase);

    // A sign-off within the 80 characters before the span.
    private static readonly Regex SignOff = JsRegex.Create(
        @"\b(?:Yours (?:faithfully|sincerely|truly)|(?:Kind |Best )?Regards|Signed(?: by)?)\b[\s\S]*\z",
        RegexOptions.IgnoreCase);

    public static RuleVerdict Judge(PageText page, PiiSpan span)
    {
        var text = page.Text;
        var start = Math.Clamp(span.Start, 0, text.Length);
        var end = Math.Clamp(span.End, start, text.Length);
        var lineStart = text.LastIndexOf('\n', Math.Max(start - 1, 0)) + 1;
        if (start == 0) lineStart = 0;
        var lineEnd = text.IndexOf('\n', end) is var n and >= 0 ? n : text.Length;
        var before = text[lineStart..start];
        var after = text[end..lineEnd];

        if (span.Label == PiiLabel.Person && (TitleBefore.IsMatch(before) || TitleAfter.IsMatch(after)))
            return new RuleVerdict(SuppressionReason.JudicialTitle, ByRole: true);

        if (span.Label == PiiLabel.Person
            && (Versus.IsMatch(after) || Versus.IsMatch(before))
            && LawReportYear.IsMatch(text.AsSpan(lineStart, lineEnd - lineStart)))
            return new RuleVerdict(SuppressionReason.Citation);

        if (BusinessLabel.IsMatch(text.AsSpan(Math.Max(0, start - 16), start - Math.Max(0, start - 16))))
            return new RuleVerdict(SuppressionReason.BusinessIdentifier);

        // The letterhead is the page's first block, when the page has a body below it.
        var blocks = Blocks.Of(text);
        if (blocks.Count > 1 && end <= blocks[0].End.Value)
            return new RuleVerdict(SuppressionReason.Letterhead);

        if (span.Label == PiiLabel.Person
            && SignOff.IsMatch(text.AsSpan(Math.Max(0, start - 80), start - Math.Max(0, start - 80))))
            return new RuleVerdict(SuppressionReason.SignatureBlock);

        return new RuleVerdict(null);
    }
}
