/*
 * Compiles one regex per query criterion and reports where each matches a text, as criterion id,
 * start and length. Find searches the given text and, when Nfkd.Decompose returns a decomposed
 * copy, searches that copy too, mapping its matches back through per-character origins. Each span
 * is reported once per criterion.
 */
using System.Text;
using System.Text.RegularExpressions;
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Pdf.Verify;

/// <summary>
/// Locates query terms in text. Offsets are indices into the string handed to <see cref="Find"/>.
/// Matches found in its NFKD-decomposed form are mapped back to that string through character origins.
/// </summary>
internal sealed class TermSearch
{
    private readonly List<(string id, Regex regex, bool isTerm)> _patterns;

    public TermSearch(CompiledQuery query)
    {
        // A match that runs past the one-second timeout throws RegexMatchTimeoutException out of
        // Find.
        RegexOptions options = RegexOptions.CultureInvariant | (query.MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
        _patterns = query.Criteria
            .Select(c => (c.Id, new Regex(RegexPattern(c, query.WholeWord), options, TimeSpan.FromSeconds(1)), c is Criterion.Term))
            .ToList();
    }

    public bool IsEmpty
        => _patterns.Count == 0;

    /// <returns>Criterion id with match start and length in the given text.</returns>
    public IEnumerable<(string id, int start, int length)> Find(string text)
    {
        (string flat, int[] lows, int[] highs)? flat = Nfkd.Decompose(text);

        foreach ((string id, Regex regex, bool isTerm) in _patterns)
        {
            // Holds the spans already yielded for this criterion, so a hit found in both texts is
            // reported only once.
            HashSet<(int, int)> seen = [];

            // Term patterns are built from decomposed text, so a term searches the original text
            // only when there is no decomposed copy.
            if (!(isTerm && flat is not null))
            {
                Match direct = regex.Match(text);
                while (direct.Success)
                {
                    if (direct.Length > 0 && seen.Add((direct.Index, direct.Length)))
                    {
                        yield return (id, direct.Index, direct.Length);
                    }
                    direct = direct.NextMatch();
                }
            }

            if (flat is null)
            {
                continue;
            }

            (string text, int[] lows, int[] highs) nfkd = flat.Value;
            Match match = regex.Match(nfkd.text);
            while (match.Success)
            {
                if (match.Length > 0)
                {
                    // The span runs from the smallest origin start to the largest origin end. For
                    // example, decomposed indices 3–4 with lows 2,2 and highs 3,3 give start 2,
                    // length 1.
                    int start = nfkd.lows.AsSpan(match.Index, match.Length).ToArray().Min();
                    int end = nfkd.highs.AsSpan(match.Index, match.Length).ToArray().Max();

                    if (seen.Add((start, end - start)))
                    {
                        yield return (id, start, end - start);
                    }
                }

                match = match.NextMatch();
            }
        }
    }

    private static string RegexPattern(Criterion criterion, bool wholeWord)
        => criterion switch
        {
            Criterion.Pattern p => p.Regex,
            Criterion.Term t when wholeWord => @"(?<![\p{L}\p{N}_])" + Escaped(Nfkd.Of(t.Text)) + @"(?![\p{L}\p{M}\p{N}_])",
            Criterion.Term t => Escaped(Nfkd.Of(t.Text)),
            _ => throw new NotSupportedException(criterion.GetType().Name)
        };

    /// <summary>Escapes each word of the term and lets any run of whitespace separate them.</summary>
    private static string Escaped(string text)
    {
        StringBuilder builder = new(text.Length);
        // A blank term yields an empty pattern, whose zero-length matches Find skips.
        foreach (string part in text.Trim().Split(null as char[], StringSplitOptions.RemoveEmptyEntries))
        {
            if (builder.Length > 0)
            {
                builder.Append(@"\s+");
            }
            builder.Append(Regex.Escape(part));
        }
        return builder.ToString();
    }
}
