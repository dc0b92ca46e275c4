namespace Lornetec.Bind.Text;

using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Text;

static class Normalization
{
    private static readonly Lazy<Data> LazyTables;

    public static Data Tables => LazyTables.Value;

    static Normalization()
    {
        // Lazy's default mode runs Load once, even when several threads read Tables first at the
        // same time.
        LazyTables = new(Load);
    }

    private static Data Load()
    {
        var data = EmbeddedJson.Load<Table>("Normalization.json");
        // Each row holds its key first and its value after it. ToDictionary throws on a duplicate
        // key, so a repeated row fails the load.
        return new
        (
            Canonical:     data.Decompositions.ToDictionary(keySelector: d => d[0], elementSelector: d => d[1..]    ),
            Compatibility: data.Compatibility .ToDictionary(keySelector: d => d[0], elementSelector: d => d[1..]    ),
            Rank:          data.Ranks         .ToDictionary(keySelector: r => r[0], elementSelector: r => r[1]    ),
            Compose:       data.Composites    .ToDictionary(keySelector: c => (c[0], c[1]), elementSelector: c => c[2]    )
        );
    }

    private sealed record Table
    (
        int[][] Decompositions,
        int[][] Compatibility,
        int[][] Ranks,
        int[][] Composites
    );

    public sealed record Data
    (
        Dictionary<int, int[]> Canonical,
        Dictionary<int, int[]> Compatibility,
        Dictionary<int, int> Rank,
        Dictionary<(int, int), int> Compose
    );

    public static (string String, int[] SourceOffsets, int[] SourceCounts)? Decompose(string text, Dictionary<int, int[]> decompositions)
    {
        // PERF: For strings below U+00A0 the decomposition is always the input
        // itself, so skip normalization entirely.
        if (text.All(static c => c < 0x00A0))
        {
            return null;
        }

        // Reordering always uses Tables.Rank, whichever decomposition map was passed in.
        var ccc = Tables.Rank;

        var @as = new List<(int, int, int)>(text.Length);

        for (var i = 0; i < text.Length;)
        {
            int w;
            // A lone surrogate fails to decode with w of 1, so the loop still advances one char.
            var decoded = Rune.DecodeFromUtf16(text.AsSpan()[i..], out var r, out w) == OperationStatus.Done;
            if
            (
                decoded &&
                decompositions.TryGetValue(r.Value, out var decomposition)
            )
            {
                // Decomposition is a single lookup with no recursion. Every resulting code point
                // maps back to the whole source range; one precomposed char at i gives entries
                // that all cover (i, i+1).
                @as.AddRange
                (
                    from cp in decomposition
                    select (cp, i, i + w)
                );
            }
            else
            {
                // Treat unpaired surrogates as themselves
                @as.Add((decoded ? r.Value : text[i], i, i + w));
            }

            i += w;
        }

        // We only need to sort in slices between Starters (ccc==0) and non-Starters (ccc!=0),
        // but since the CCC for all Starters is 0 we don't need to check for that. An insertion
        // sort is used since these slices almost always end up being quite short. See the
        // normalization algorithm for reordering marks (R2-R3):
        //
        // https://www.unicode.org/reports/tr15/#Reordering_R2_R3
        for (var i = 1; i < @as.Count; ++i)
        {
            for (var j = i; j > 0; --j)
            {
                var cci = ccc.GetValueOrDefault(@as[j].Item1);
                // A code point missing from Rank counts as 0, a starter. Marks of equal class are
                // never swapped, so their order is kept.
                if (cci == 0 || ccc.GetValueOrDefault(@as[j - 1].Item1) <= cci)
                {
                    break;
                }

                (@as[j - 1], @as[j]) = (@as[j], @as[j - 1]);
            }
        }

        var as2 = new StringBuilder(text.Length);
        var os1 = new List<int>(text.Length);
        var os2 = new List<int>(text.Length);

        foreach (var (codePoint, sourceStart, sourceEnd) in @as)
        {
            // Surrogate values are not valid runes, so they go back in as a single char.
            var chunk = Rune.IsValid(codePoint) ? new Rune(codePoint).ToString() : ((char)codePoint).ToString();
            as2.Append(chunk);

            // A supplementary code point takes two chars, and both get the same range. This keeps
            // the offset arrays the same length as the output.
            for (var i = 0; i < chunk.Length; ++i)
            {
                os1.Add(sourceStart);
                os2.Add(sourceEnd);
            }
        }

        var normalized = as2.ToString();

        // Null means the input is already in this form.
        return normalized == text ? null : (normalized, os1.ToArray(), os2.ToArray());
    }
}
