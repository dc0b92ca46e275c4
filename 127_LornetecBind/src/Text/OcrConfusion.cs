namespace Lornetec.Bind.Text;

/// <summary>
/// Comparing text that a text layer and an image layer each claim to have.
/// </summary>
public static class OcrConfusion
{
    /// <summary>
    /// Whether two strings are the same apart from substitutions a text extractor and an OCR engine
    /// are known to swap for each other: visually alike letters, and "rn" for "m". A space and
    /// nothing else is not any of these, which is what keeps the check useful on hyphenated words.
    /// This is deliberately not Levenshtein distance with OCR-motivated weights: those charge for
    /// an insertion or a deletion too, and none of the differences here are one.
    /// </summary>
    public static bool Equivalent(string a, string b)
        => Canonical(a) == Canonical(b);

    /// <summary>
    /// How closely two strings agree, 1 for identical and 0 for entirely different, by edit
    /// distance. For ranking, not for the accept/reject decision.
    /// </summary>
    public static float Quality(string a, string b)
    {
        int longer = Math.Max(a.Length, b.Length);
        // Two empty strings count as identical rather than dividing by zero. "cat" against "cut"
        // is distance 1 over length 3, giving 0.667.
        return longer == 0 ? 1f : 1f - (float)Distance(a, b) / longer;
    }

    /// <summary>
    /// "rn" is replaced before the letter mapping, so "corner" and "comer" compare as equal. Both
    /// strings go through the same mapping.
    /// </summary>
    private static string Canonical(string s)
        => new string(s.Replace("rn", "m", StringComparison.Ordinal).Select(c => c switch
        {
            'O' => '0', 'I' or 'l' => '1', _ => c   // The visually alike pairs; case is kept, ' c '/' C ' is a real difference
        }).ToArray());

    private static int Distance(string a, string b)
    {
        // One row of the Levenshtein table is kept; diagonal holds the previous row's value at j-1
        // before it is overwritten.
        var row = Enumerable.Range(0, b.Length + 1).ToArray();
        for (int i = 1; i <= a.Length; i++)
        {
            int diagonal = row[0];
            row[0] = i;
            for (int j = 1; j <= b.Length; j++)
            {
                int next = row[j];
                row[j] = Math.Min(Math.Min(row[j] + 1, row[j - 1] + 1),
                                  diagonal + (a[i - 1] == b[j - 1] ? 0 : 1));
                diagonal = next;
            }
        }
        return row[b.Length];
    }
}
