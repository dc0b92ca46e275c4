using System.Text.RegularExpressions;

namespace Lornetec.Bind.Text;

/// <summary>
/// Whether a harvested span holds a standalone redaction callout rather than an email: an
/// <c>@</c> at the start of a word, or one followed by whitespace or by a digit run instead of a
/// domain.
/// </summary>
public static class EmailCallout
{
    private static readonly Regex Callout = new(@"(?:^|\s)@|@(?:\s|[\d.,]+(?:\s|\z))", RegexOptions.CultureInvariant);

    public static bool Is(string span) => Callout.IsMatch(span);
}

/// <summary>
/// Where a name sits relative to a law firm's contact block: in no such block, in the first or
/// last block of the text, or in a block between.
/// </summary>
public static class FirmBlock
{
    public enum Position { None, Edge, Inner }

    /// <summary>Law-firm suffixes the <see cref="Firm"/> pattern ends with.</summary>
    public const string LawFirmSuffixes = "LLP|Lawyers|Solicitors|Barristers|Attorneys|Legal";

    public static readonly Regex Firm = JsRegex.Create($@"\b[A-Z][\w'’-]*[\t\n\v\f\r \u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000\ufeff]+(?:{LawFirmSuffixes})\b", RegexOptions.None);

    /// <summary>Role labels a party block opens with (<c>Plaintiff:</c>).</summary>
    public const string PartyLabels = "Plaintiff|Defendant|Applicant|Respondent|Appellant|Claimant|Purchaser|Vendor|Lessor|Lessee|Landlord|Tenant|Buyer|Seller|Borrower|Lender|Guarantor|Employer|Employee|Client|Witness|Deponent|Petitioner|Decedent|Executor|Executrix|Administrator|Trustee|Beneficiary|Testator|Testatrix|Settlor|Objector|Intervenor|Guardian";
    /// <summary>A line led by a party label — such a block is a party's, not a firm's.</summary>
    private static readonly Regex LineLedByVocabularyNoun = JsRegex.Create($@"^[\t\n\v\f\r \u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000\ufeff]*(?:{PartyLabels})s?\b", RegexOptions.IgnoreCase | RegexOptions.Multiline);

    /// <summary>An @ or a run of three digits — an email or a phone number.</summary>
    private static readonly Regex Mark = JsRegex.Create(@"@|\d{3}", RegexOptions.None);
    /// <summary>Ordinary prose: four lower-case words in a row.</summary>
    private static readonly Regex ProperseSentence = JsRegex.Create(@"\b[a-z]+ [a-z]+ [a-z]+ [a-z]+\b", RegexOptions.None);

    /// <summary>The position of <paramref name="index"/>'s firm block in <paramref name="text"/>.
    /// <c>Edge</c> = first or last block; <c>Inner</c> = a block between them. Text of a single
    /// block, or an index in no firm block, gives <c>None</c>. <paramref name="index"/> is an offset
    /// in <paramref name="text"/>.</summary>
    public static Position Of(string text, int index)
    {
        var blocks = Blocks.Of(text);
        // A single block would be both first and last, so Edge and Inner cannot be told apart.
        if (blocks.Count < 2)
            return Position.None;
        for (var i = 0; i < blocks.Count; i++)
        {
            var range = blocks[i];
            var (start, end) = (range.Start.Value, range.End.Value);
            // Ranges are half-open, so an index inside a gap matches no block and falls through to
            // None.
            if (index < start || index >= end)
                continue;
            if (!IsFirmName(text.AsSpan(start, end - start)))
                return Position.None;
            return i == 0 || i == blocks.Count - 1 ? Position.Edge : Position.Inner;
        }
        return Position.None;
    }

    private static bool IsFirmName(ReadOnlySpan<char> block)
    {
        // A block needs an @ or a three-digit run, and no line led by a party label, before its
        // lines are weighed.
        if (!Mark.IsMatch(block) || LineLedByVocabularyNoun.IsMatch(block))
            return false;
        int lines = 0, prose = 0;
        var firm = false;
        foreach (var line in block.EnumerateLines())
        {
            lines++;
            // A prose line is never counted as a firm line, even when it also matches Firm.
            if (ProperseSentence.IsMatch(line))
                prose++;
            else if (Firm.IsMatch(line))
                firm = true;
        }
        // Prose must be under a third of the lines. 2 prose lines of 6 fail (6 < 6 is false),
        // while 1 of 4 passes.
        return firm && prose * 3 < lines;
    }
}
