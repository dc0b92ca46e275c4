using System.Text.RegularExpressions;
using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.Services.VersionOrdering;

/// <summary>
/// Orders a listing of files into original/modified pairs from their names alone. Rules are pure
/// (no I/O). A rule yields a trusted pair or none; files no rule could pair are left out.
/// </summary>
internal static class SortRules
{
    /// <summary>Bounds how long the capital-run pattern may run on a pathological name.</summary>
    private static readonly TimeSpan CapitalRunTimeLimit = TimeSpan.FromMilliseconds(250);

    /// <summary>Two or more capital words only, so a lowercase or single-capital bracketed note never matches.</summary>
    private static readonly Regex CapitalRun = new Regex(
        @"\[\s*[A-Z]{2,}(?:\s+[A-Z]{2,})+\s*\]",
        RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture,
        CapitalRunTimeLimit);

    /// <summary>Words too common to say which document a name belongs to.</summary>
    private static readonly HashSet<string> FunctionWords = new HashSet<string>(StringComparer.Ordinal)
    {
        "a", "an", "and", "the", "to", "of", "for", "in", "on", "with", "by", "at", "or",
    };

    /// <summary>
    /// The name the rules match on: the display name without extension, bracketed capital runs and
    /// markup prefix.
    /// </summary>
    public static string Cleaned(IInputFile file) =>
        DocumentGrouping.WithoutMarkupPrefix(CapitalRun.Replace(file.DisplayFileName.WithoutExt, " ")).Trim();

    /// <summary>
    /// The trusted pairs, each with the rule that made the decision. Files no rule could pair are
    /// not returned.
    /// </summary>
    /// <param name="files">The files in the listing.</param>
    /// <param name="isLeft">Whether a file reads as the original; the human convention.</param>
    public static IReadOnlyList<(IInputFile Original, IInputFile Modified, string Rule)> Pairs(
        IReadOnlyList<IInputFile> files,
        Func<IInputFile, bool> isLeft)
    {
        var pairs = new List<(IInputFile Original, IInputFile Modified, string Rule)>();

        var remaining = files.ToList();
        void Pair(IInputFile a, IInputFile b, string rule)
        {
            pairs.Add((a, b, rule));
            // Removal is by reference, so two distinct files that compare equal are not both
            // dropped.
            remaining.RemoveAll(f => ReferenceEquals(f, a) || ReferenceEquals(f, b));
        }

        // Exactly two files sharing one identity key form a pair.
        foreach (var two in remaining
                     .GroupBy(f => DocumentGrouping.IdentityKeyOf(Cleaned(f)), StringComparer.Ordinal)
                     .Where(g => g.Key is not null && g.Count() == 2)
                     .Select(g => g.ToList())
                     .Where(two => Unambiguous(two[0], two[1]))
                     .ToList())
        {
            Pair(two[0], two[1], "clean-name");
        }

        // Built once after the clean-name pass; later passes only remove files, so every lookup
        // still finds its key.
        var cleaned = remaining.ToDictionary(f => f, f => WordsOf(Cleaned(f)), InputFileIdentity.Instance);

        foreach (var file in remaining.ToList())
        {
            // An earlier iteration may already have paired this file, since the loop runs over a
            // snapshot of the list.
            if (remaining.Any(f => ReferenceEquals(f, file)))
            {
                var others = remaining
                    .Where(f => !ReferenceEquals(f, file) && IsInside(cleaned[file], cleaned[f]))
                    .ToList();
                // The partner must be the only name this file sits inside, and no third file may
                // nest with the partner either way, so "A B" inside both "A B C" and "A B D" pairs
                // neither.
                if (others is [var other] &&
                    !remaining.Any(f =>
                        !ReferenceEquals(f, other) &&
                        !ReferenceEquals(f, file) &&
                        (IsInside(cleaned[f], cleaned[other]) || IsInside(cleaned[other], cleaned[f]))) &&
                    Unambiguous(file, other))
                {
                    Pair(file, other, "name-inside");
                }
            }
        }

        // Whatever remains is split by the human convention, and best-fit runs only when the two
        // sides are the same size.
        var lefts = remaining.Where(isLeft).ToList();
        var rights = remaining.Where(f => !isLeft(f)).ToList();
        if (lefts.Count == rights.Count)
        {
            var n = lefts.Count;
            // At most four per side keeps the search to 4! = 24 orderings; an empty or larger
            // listing is left for the user.
            if (n is > 0 and <= 4 &&
                StableAssignment(lefts, rights, cleaned, Unambiguous) is { } matched)
            {
                foreach (var (a, b) in matched)
                {
                    Pair(a, b, "best-fit");
                }
            }
        }

        return pairs;
    }

    /// <summary>
    /// Whether the words of <paramref name="inner"/> appear in order within the longer
    /// <paramref name="outer"/>, with at least two significant words to go on.
    /// </summary>
    private static bool IsInside(List<string> inner, List<string> outer)
    {
        // Containment needs a strictly longer outer name and at least two distinct words of three
        // letters or more in the inner one; "v2 a1" never qualifies.
        if (inner.Count >= outer.Count || WordsOf(inner).Count() < 2)
        {
            return false;
        }

        var matched = 0;
        foreach (var word in outer)
        {
            // Greedy in-order matching: gaps are allowed but order is not, so "plan site" is
            // inside "plan for new site" but not "site plan draft".
            if (matched < inner.Count && word == inner[matched])
            {
                matched++;
            }
        }

        return matched == inner.Count;
    }

    /// <summary>The words and numbers of a cleaned name in order, lower-cased, without function words.</summary>
    private static List<string> WordsOf(string cleaned) => FileNameLexer.Lex(cleaned)
        .Where(t => t.Type is TokenType.Word or TokenType.Number)
        .Select(t => t.Text.ToLowerInvariant())
        .Where(w => !FunctionWords.Contains(w))
        .ToList();

    /// <summary>
    /// Only words of three letters or more, deduplicated, count as significant, so short tokens and
    /// repeats never inflate an overlap.
    /// </summary>
    private static IEnumerable<string> WordsOf(IEnumerable<string> name) =>
        name.Where(w => w.Length >= 3).Distinct(StringComparer.Ordinal);

    /// <summary>Two distinct files that do not span different documents.</summary>
    private static bool Unambiguous(IInputFile a, IInputFile b) =>
        !a.Equals(b) && !DocumentGrouping.SpansDistinctDocuments(new[] { a, b });

    /// <summary>Every ordering of the given items.</summary>
    private static IEnumerable<List<int>> Permutations(List<int> items)
    {
        // The empty and one-item lists each yield themselves once, which ends the recursion.
        if (items.Count <= 1)
        {
            yield return items;
            yield break;
        }

        foreach (var first in items)
        {
            // Filtering by value assumes the indices are distinct, which Enumerable.Range
            // guarantees here.
            foreach (var rest in Permutations(items.Where(i => i != first).ToList()))
            {
                yield return [first, .. rest];
            }
        }
    }

    /// <summary>
    /// The left-to-right assignment with the largest total word overlap. Every pair in it must share
    /// a word, the total must reach a minimum and be at least twice the runner-up's, and every pair
    /// must be eligible; otherwise the result is <c>null</c>.
    /// </summary>
    private static List<(IInputFile left, IInputFile right)>? StableAssignment(
        List<IInputFile> lefts,
        List<IInputFile> rights,
        Dictionary<IInputFile, List<string>> cleaned,
        Func<IInputFile, IInputFile, bool> eligible)
    {
        int Overlap(IInputFile a, IInputFile b) =>
            WordsOf(cleaned[a]).Intersect(WordsOf(cleaned[b]), StringComparer.Ordinal).Count();

        var ranked = Permutations(Enumerable.Range(0, rights.Count).ToList())
            .Select(order => (Order: order, Rates: order.Select((j, i) => Overlap(lefts[i], rights[j])).ToList()))
            .Select(x => (x.Order, Total: x.Rates.Sum(), AllMatched: x.Rates.All(n => n > 0)))
            .OrderByDescending(x => x.Total)
            .ToList();

        // Permutations always yields at least one ordering, so ranked is never empty; with one
        // right file there is no runner-up and the threshold falls back to 0.
        var best = ranked[0];
        var runnerUp = ranked.Count > 1 ? ranked[1].Total : 0;
        // A single left/right pair has no competing assignment to beat, so it must share two
        // significant words instead of one.
        var minimum = lefts.Count == 1 ? 2 : 1;
        if (!best.AllMatched ||
            best.Total < minimum ||
            best.Total < 2 * runnerUp ||
            lefts.Where((left, i) => !eligible(left, rights[best.Order[i]])).Any())
        {
            return null;
        }

        return best.Order.Select((j, i) => (lefts[i], rights[j])).ToList();
    }
}
