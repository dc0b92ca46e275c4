/*
 * Builds a table of code points through chained mutators, each returning the same instance, then
 * turns it into a regex fragment. ToPattern collects maximal runs of members. For a BMP set it
 * emits one character class. For a full set it splits the runs into surrogate-pair sequences,
 * guarded lone-surrogate classes and a class for the other BMP code units, then joins them as
 * alternatives.
 */
namespace Lornetec.Bind.Text.Unicode;

using System.Globalization;
using System.Text;

/// <summary>A set of code points over the Basic Multilingual Plane or the whole Unicode range,
/// rendered as a .NET regular expression that matches any one member. Supplementary code points
/// become surrogate-pair alternatives, and lone surrogates only match when unpaired.</summary>
internal sealed class CodePointSet
{
    /// <summary>
    /// One flag per code point, indexed by value: 0x10000 entries for the BMP, 0x110000 for the
    /// full range.
    /// </summary>
    private readonly bool[] members;

    private CodePointSet(bool full)
    {
        members = new bool[(full ? 0x10FFFF : 0xFFFF) + 1];
    }

    public bool IsFull => members.Length > 0x10000;

    public static CodePointSet Create(bool full) => new(full);

    public CodePointSet Add(int codePoint)
    {
        // Code points past the table, such as supplementary ones in a BMP set, are dropped without
        // error.
        if (codePoint < members.Length)
        {
            members[codePoint] = true;
        }

        return this;
    }

    public CodePointSet AddRange(int first, int last)
    {
        // The upper bound is clamped to the table, so a range reaching past the BMP fills only its
        // BMP part.
        for (int cp = first; cp <= Math.Min(last, members.Length - 1); cp++)
        {
            members[cp] = true;
        }

        return this;
    }

    public CodePointSet UnionWith(CodePointSet other)
    {
        for (int i = 0; i < members.Length; i++)
        {
            members[i] |= other.members[i];
        }

        return this;
    }

    public CodePointSet AddWhere(Func<int, bool> predicate)
    {
        for (int cp = 0; cp < members.Length; cp++)
        {
            if (predicate(cp))
            {
                members[cp] = true;
            }
        }

        return this;
    }

    public CodePointSet Invert()
    {
        for (int cp = 0; cp < members.Length; cp++)
        {
            members[cp] = !members[cp];
        }

        return this;
    }

    /// <summary>Adds every member of each equivalence class that already has a member in the set.</summary>
    public CodePointSet AddEquivalents()
    {
        foreach (int[] group in EquivalenceClasses.All(IsFull))
        {
            if (group.Any(cp => members[cp]))
            {
                foreach (int cp in group)
                {
                    members[cp] = true;
                }
            }
        }

        return this;
    }

    public string ToPattern()
    {
        List<(int Start, int End)> ranges = Ranges().ToList();
        if (ranges.Count == 0)
        {
            // An empty negative lookahead never succeeds, so an empty set yields a pattern that
            // matches nothing.
            return "(?!)";
        }

        if (!IsFull)
        {
            return CharClass(ranges);
        }

        List<string> parts = [];
        // Only the supplementary part of each run is encoded as pairs; its BMP part is covered by
        // the clipped classes below.
        foreach ((int start, int end) in ranges.Where(r => r.End > 0xFFFF))
        {
            parts.AddRange(SurrogateRanges(Math.Max(start, 0x10000), end));
        }

        List<(int Start, int End)> high = Clip(ranges, 0xD800, 0xDBFF);
        if (high.Count > 0)
        {
            // The lookahead stops a high surrogate from matching when it starts a valid pair.
            parts.Add(CharClass(high) + "(?![\\uDC00-\\uDFFF])");
        }

        List<(int Start, int End)> low = Clip(ranges, 0xDC00, 0xDFFF);
        if (low.Count > 0)
        {
            // The lookbehind likewise rejects a low surrogate that ends a pair.
            parts.Add("(?<![\\uD800-\\uDBFF])" + CharClass(low));
        }

        List<(int Start, int End)> other = Clip(ranges, 0, 0xD7FF)
            .Concat(Clip(ranges, 0xE000, 0xFFFF))
            .ToList();
        if (other.Count > 0)
        {
            parts.Add(CharClass(other));
        }

        // Several alternatives are wrapped in a non-capturing group so the fragment acts as one
        // unit when embedded or quantified.
        if (parts.Count != 1)
        {
            return "(?:" + string.Join('|', parts) + ")";
        }

        return parts[0];
    }

    private IEnumerable<(int Start, int End)> Ranges()
    {
        for (int cp = 0; cp < members.Length; cp++)
        {
            if (!members[cp])
            {
                continue;
            }

            int start = cp;
            // Extends the run while the next flag is set; the outer loop then resumes after the
            // run's end.
            while (cp + 1 < members.Length && members[cp + 1])
            {
                cp++;
            }

            yield return (start, cp);
        }
    }

    private static List<(int Start, int End)> Clip(List<(int Start, int End)> ranges, int first, int last) =>
        ranges
            .Where(r => r.End >= first && !(r.Start > last))
            .Select(r => (Math.Max(r.Start, first), Math.Min(r.End, last)))
            .ToList();

    private static string CharClass(IReadOnlyList<(int Start, int End)> ranges)
    {
        if (ranges.Count == 1 && ranges[0].Start == ranges[0].End)
        {
            return Escape(ranges[0].Start);
        }

        StringBuilder builder = new("[");
        foreach ((int start, int end) in ranges)
        {
            builder.Append(Escape(start));
            if (end > start)
            {
                builder.Append('-').Append(Escape(end));
            }
        }

        return builder.Append(']').ToString();
    }

    /// <summary>
    /// Every unit becomes a four-digit hex escape, so no metacharacter such as ] or - appears
    /// literally inside a class.
    /// </summary>
    private static string Escape(int codeUnit) =>
        "\\u" + codeUnit.ToString("X4", CultureInfo.InvariantCulture);

    private static IEnumerable<string> SurrogateRanges(int first, int last)
    {
        (int firstHigh, int firstLow) = Split(first);
        (int lastHigh, int lastLow) = Split(last);
        if (firstHigh == lastHigh)
        {
            yield return Escape(firstHigh) + CharClass([(firstLow, lastLow)]);
            yield break;
        }

        yield return Escape(firstHigh) + CharClass([(firstLow, 0xDFFF)]);
        if (lastHigh - firstHigh > 1)
        {
            yield return CharClass([(firstHigh + 1, lastHigh - 1)]) + "[\\uDC00-\\uDFFF]";
        }

        yield return Escape(lastHigh) + CharClass([(0xDC00, lastLow)]);
    }

    private static (int High, int Low) Split(int cp)
    {
        // Callers pass only values of at least 0x10000, so the string is always a surrogate pair.
        string pair = char.ConvertFromUtf32(cp);
        return (pair[0], pair[1]);
    }
}
