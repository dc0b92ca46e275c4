namespace Lornetec.Bind.Text;

/// <summary>
/// Where an old baseline's anchor landed in the current document version: pure
/// comparison of an anchor against current-version content.
/// </summary>
public static class AnchorMatcher
{
    /// <summary>Maximum difference-hash distance for two images to count as derivatives.</summary>
    public const int DHashTolerance = 4;

    /// <summary>Minimum number of set bits in an anchor's difference hash for a derivative match.</summary>
    public const int MinDHashBits = 16;

    /// <summary>
    /// The run the anchored text lands in: the only eligible occurrence of the
    /// anchor's collapsed covered text whose neighbouring tokens on the same line
    /// equal the anchor's context tokens, and <see langword="null"/> when there is
    /// none, more than one, or the anchor carries no context.
    /// </summary>
    public static int? MatchText(Anchor.Text anchor, string text, Func<int, int, bool> eligible)
    {
        var covered = JoinedText.Collapse(anchor.Covered);
        if (covered.Length == 0) return null;
        // The '|' sentinel is collapsed with the context and then cut off, which assumes Collapse
        // keeps it as the last character.
        var before = LastToken(JoinedText.Collapse(anchor.Before + "|")[..^1]);
        var after = FirstToken(JoinedText.Collapse("|" + anchor.After)[1..]);
        int? match = null;
        // The search restarts at i + 1, so overlapping occurrences are each tried.
        for (var i = text.IndexOf(covered, StringComparison.Ordinal);
            i >= 0;
            i = text.IndexOf(covered, i + 1, StringComparison.Ordinal))
        {
            if (!eligible(i, covered.Length)) continue;
            var after_ = i + covered.Length;
            // With no context, every occurrence is skipped and the result is null.
            if (before.Length == 0 && after.Length == 0) continue;
            // Only the 64 characters on each side are searched, so a longer neighbouring token is
            // seen truncated.
            if (before.Length > 0
                && LastToken(text[Math.Max(0, i - 64)..i]) != before) continue;
            if (after.Length > 0
                && FirstToken(text[after_..Math.Min(text.Length, after_ + 64)]) != after) continue;
            // A second qualifying occurrence makes the match ambiguous.
            if (match is not null) return null;
            match = i;
        }
        return match;
    }

    /// <summary>The last token of the last line of <paramref name="s"/>, with the spaces that trail it.</summary>
    static string LastToken(string s)
    {
        s = s[(s.LastIndexOf('\n') + 1)..];
        var end = s.Length;
        while (end > 0 && s[end - 1] == ' ') end--;
        // Trailing spaces stay attached: "foo bar  " gives "bar  ". Spacing must therefore match
        // exactly.
        return end == 0 ? "" : s[(s.LastIndexOf(' ', end - 1) + 1)..];
    }

    /// <summary>The first token of the first line of <paramref name="s"/>, with the spaces that lead it.</summary>
    static string FirstToken(string s)
    {
        if (s.IndexOf('\n') is var nl && nl >= 0) s = s[..nl];
        var start = 0;
        while (start < s.Length && s[start] == ' ') start++;
        if (start == s.Length) return "";
        var space = s.IndexOf(' ', start);
        // Leading spaces stay attached: "  foo bar" gives "  foo".
        return s[..(space < 0 ? s.Length : space)];
    }

    /// <summary>The page the anchored fingerprint is left on: the only page carrying it.</summary>
    public static int? MatchPage(Anchor.Page anchor, IReadOnlyList<string> newPages)
    {
        int? match = null;
        for (var i = 0; i < newPages.Count; i++)
            if (newPages[i] == anchor.Fingerprint)
            {
                // A fingerprint found on two pages binds to neither.
                if (match is not null) return null;
                match = i;
            }
        return match;
    }

    /// <summary>
    /// The image the anchored crop is left as: the same object, or else the one
    /// derivative per the DHash rule.
    /// </summary>
    public static (int Page, Quad Rect, float Confidence)? MatchImage(
        Anchor.Image anchor,
        IReadOnlyList<PlacedImage> oldImages,
        IReadOnlyList<PlacedImage> images)
    {
        // An object on several pages cannot be left to an object-hash match.
        if (oldImages.Count(i => i.ObjectHash == anchor.ObjectHash) > 1) return null;
        var same = images.Where(i => i.ObjectHash == anchor.ObjectHash).ToList();
        // Exactly one current placement of the same object binds with full confidence.
        if (same.Count == 1)
        {
            var p = same[0];
            return (p.Page, p.ToPage(anchor.RectInImage), 1);
        }

        // A hash with fewer than 16 set bits is too uniform to identify a derivative.
        if (same.Count > 1 || ulong.PopCount(anchor.DHash) < MinDHashBits) return null;
        // Another old image within tolerance would make any derivative ambiguous.
        if (oldImages.Any(i => i.ObjectHash != anchor.ObjectHash && DHashMatches(i, anchor))) return null;

        var derivative = images.Where(i => i.ObjectHash != anchor.ObjectHash && DHashMatches(i, anchor))
            .Select(i => (Image: i, Distance: ulong.PopCount(i.DHash ^ anchor.DHash))).ToList();
        // A candidate whose object already existed in the old version is not a derivative.
        if (derivative.Count != 1
            || oldImages.Any(i => i.ObjectHash == derivative[0].Image.ObjectHash))
            return null;
        // Example: distance 3 gives confidence 1 - 3/64 ≈ 0.953; at the tolerance of 4 it is
        // 0.9375.
        return (derivative[0].Image.Page,
            derivative[0].Image.ToPage(anchor.RectInImage),
            1 - (float)derivative[0].Distance / 64);
    }

    /// <summary>
    /// A zero hash never matches.
    /// </summary>
    static bool DHashMatches(PlacedImage a, Anchor.Image b) =>
        a.DHash is not 0 && ulong.PopCount(a.DHash ^ b.DHash) <= DHashTolerance;
}
