namespace Lornetec.Docx.ChangeList.DeparturesTable.Extraction.ClauseTitleEmbeddings;

/// <summary>
/// Matches clause text to a common clause title by comparing character-trigram embeddings: each
/// title is compared with every run of the same number of words in the text, and the best title
/// is returned when its similarity reaches <see cref="MinimumSimilarity"/>. Trigrams make the match
/// tolerant of word forms ("confidential" against "Confidentiality").
/// </summary>
internal static class ClauseTitleEmbeddingMatcher
{
    private const int Dimensions = 512;
    private const double MinimumSimilarity = 0.6;

    private static readonly string[] S_TITLES =
    [
        "Limitation of Liability",
        "Confidentiality",
        "Indemnity",
        "Termination",
        "Governing Law",
        "Force Majeure",
        "Payment Terms",
        "Intellectual Property",
        "Warranties",
        "Assignment",
        "Notices",
        "Severability",
        "Waiver",
        "Entire Agreement",
        "Dispute Resolution",
        "Data Protection",
        "Insurance",
        "Audit",
        "Non-solicitation",
        "Non-compete",
        "Definitions",
    ];

    private static readonly (string Title, int WordCount, double[] Vector)[] S_TITLE_VECTORS =
        S_TITLES.Select(t => (t, Words(t).Length, Embed(Words(t)))).ToArray();

    public static string? TryMatch(string text)
    {
        string[] words = Words(text);
        string? best = null;
        double bestScore = MinimumSimilarity;
        foreach ((string title, int count, double[] vector) in S_TITLE_VECTORS)
        {
            for (int start = 0; start + count <= words.Length; start++)
            {
                double score = Cosine(vector, Embed(words.AsSpan(start, count).ToArray()));
                // Strictly greater, so on a tie the title listed first is kept.
                if (score > bestScore || (best is null && score >= bestScore))
                {
                    best = title;
                    bestScore = score;
                }
            }
        }

        return best;
    }

    private static string[] Words(string text) =>
        text.ToLowerInvariant()
            .Split(c => !char.IsLetter(c))
            .Where(w => w.Length > 0)
            .ToArray();

    private static string[] Split(this string text, Func<char, bool> isSeparator)
    {
        var words = new List<string>();
        int start = 0;
        for (int i = 0; i <= text.Length; i++)
        {
            if (i == text.Length || isSeparator(text[i]))
            {
                words.Add(text.Substring(start, i - start));
                start = i + 1;
            }
        }

        return words.ToArray();
    }

    /// <summary>
    /// Hashes the trigrams of each word, padded with a boundary mark, into a unit-length vector.
    /// </summary>
    private static double[] Embed(string[] words)
    {
        var vector = new double[Dimensions];
        foreach (string word in words)
        {
            string padded = "#" + word + "#";
            for (int i = 0; i + 3 <= padded.Length; i++)
            {
                vector[Bucket(padded.AsSpan(i, 3))] += 1;
            }
        }

        double norm = Math.Sqrt(vector.Sum(v => v * v));
        if (norm > 0)
        {
            for (int i = 0; i < vector.Length; i++)
            {
                vector[i] /= norm;
            }
        }

        return vector;
    }

    private static int Bucket(ReadOnlySpan<char> trigram)
    {
        // FNV-1a, so buckets are the same from run to run (string.GetHashCode is randomised).
        uint hash = 2166136261;
        foreach (char c in trigram)
        {
            hash = (hash ^ c) * 16777619;
        }

        return (int)(hash % Dimensions);
    }

    private static double Cosine(double[] a, double[] b)
    {
        double dot = 0;
        for (int i = 0; i < a.Length; i++)
        {
            dot += a[i] * b[i];
        }

        return dot;
    }
}
