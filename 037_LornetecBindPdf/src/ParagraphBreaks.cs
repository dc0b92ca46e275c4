using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Detects soft paragraph breaks between consecutive lines on a single page and returns a
/// parallel boolean mask of the same length: <c>true</c> means "start a new paragraph here."
/// 
/// Lines that share a baseline are first merged into one scope; each scope boundary is then
/// judged by its line gap, fonts, sizes, styling, alignment and list labels.
/// </summary>
internal static class ParagraphBreaks
{
    public static bool[] Before(IReadOnlyList<Line> lines)
    {
        var shapes = lines.Select(l => Shape.FromLines([l])).ToList();

        // Per-block max right edge across the whole page.
        var maxRightByBlock = new Dictionary<int, double>();
        // Only horizontal lines contribute. Each per-line shape has exactly one block, so
        // Blocks[0] is that line's block.
        foreach (var s in shapes.Where(s => s.Horizontal))
        {
            maxRightByBlock[s.Blocks[0]] = Math.Max(
                maxRightByBlock.GetValueOrDefault(s.Blocks[0], double.MinValue), s.Right);
        }

        // Find scope spans
        var scopes = new List<(int StartIdx, Shape Shape)>();
        {
            var lineIdx = 0;
            while (lineIdx < lines.Count)
            {
                // A scope grows while each line shares a baseline with the one before it.
                // Comparing neighbours in a chain lets a long run drift further than one tolerance
                // overall.
                var scopeEnd = lineIdx + 1;
                while (scopeEnd < lines.Count
                       && AreInSameScope(shapes[scopeEnd - 1], shapes[scopeEnd]))
                {
                    scopeEnd++;
                }

                // A one-line scope reuses its per-line shape. Only multi-line scopes are rebuilt
                // from their merged words.
                var shape = scopeEnd == lineIdx + 1 ? shapes[lineIdx] :
                    // Create new "merged" Shape that spans the range of the scope
                    Shape.FromLines([.. lines.Skip(lineIdx).Take(scopeEnd - lineIdx)]);

                scopes.Add((lineIdx, shape));
                lineIdx = scopeEnd;
            }
        }

        // Entry s is the gap from scope s-1 to scope s, so entry 0 is always null.
        var lineHeights = scopes
            .Select((t, s) => s == 0 ? null : CalculateLineHeight(scopes[s - 1].Shape, t.Shape))
            .Append(null)
            .ToList();
        var lineHeightsPerSize = TypicalLineHeights(lineHeights);

        var breaks = new bool[lines.Count];
        var lastBreak = 0;
        for (var i = 1; i < scopes.Count; i++)
        {
            var pred = scopes[i - 1].Shape;
            var scope = scopes[i].Shape;
            // When there is no horizontal next scope, nextGap is 0. The second test below then
            // fails, because a measured height is always positive.
            var nextGap = i + 1 < scopes.Count && scope.Horizontal && scopes[i + 1].Shape.Horizontal
                ? scope.Baseline - scopes[i + 1].Shape.Baseline
                : 0;
            // A gap is regular if it is within 10% of the previous gap, or at most 1.1 times the
            // next gap. For example, 14 against a next gap of 13 passes, because 14 <= 14.3.
            var regularGap = lineHeights[i] switch
            {
                { } x => lineHeights[i - 1] is { } before && AlmostEqual(x.Item2, before.Item2)
                         || x.Item2 <= 1.1 * nextGap,
                _ => false
            };
            // lastBreak starts at 0, so the first scope counts as a paragraph start.
            if (Predicate(pred, scope, lastBreak == i - 1,
                    MaxRight(pred.Blocks.Concat(scope.Blocks)), MaxRight(pred.Blocks),
                    lineHeightsPerSize, regularGap))
            {
                // Only flag the FIRST line of the scope.
                breaks[scopes[i].StartIdx] = true;
                lastBreak = i;
            }
        }

        return breaks;

        double MaxRight(IEnumerable<int> blocks) =>
            blocks.Max(b => maxRightByBlock.GetValueOrDefault(b, double.MinValue));
    }

    private static bool AreInSameScope(Shape prev, Shape cur)
    {
        if (!prev.Horizontal || !cur.Horizontal) return false;
        // Same scope if the baselines differ by less than half the larger size. For sizes 10 and
        // 12, that means less than 6.
        return Math.Abs(prev.Baseline - cur.Baseline) < 0.5 * Math.Max(prev.Size, cur.Size);
    }

    private static bool Predicate(Shape prev, Shape cur, bool prevStartsParagraph, double maxRight,
        double prevMaxRight, IReadOnlyDictionary<double, double> lineHeightsPerSize, bool regularGap)
    {
        // Lines that share no block always break. For non-horizontal text, this is the only test.
        var otherBlock = !prev.Blocks.Intersect(cur.Blocks).Any();
        if (!prev.Horizontal || !cur.Horizontal) return otherBlock;

        var size = prev.Size;
        var bothInvisible = prev.Invisible && cur.Invisible;
        // Invisible text on both sides gets a full size of slack instead of 20%.
        var tolerance = (bothInvisible ? 1 : 0.2) * size;
        // PDF y grows upward, so a positive gap means the current line is lower on the page.
        var lineGap = prev.Baseline - cur.Baseline;
        // The gap is normal when it matches the neighbouring gaps or does not exceed
        // the page's typical line height for the previous line's size.
        var normalGap = lineGap > 0
                        && (regularGap
                            || lineGap <= 1.3 * lineHeightsPerSize.GetValueOrDefault(prev.Size, 1.2 * prev.Size));
        var sameSize = SimilarSize(prev.Size, cur.Size, bothInvisible);
        // The current line also counts as the same font when the previous line's last letter
        // matches its first letter. This lets a line whose dominant font differs still flow on.
        var sameFont = prev.Font == cur.Font && sameSize
                       || prev.LastFont == cur.FirstFont && SimilarSize(prev.LastSize, cur.FirstSize, bothInvisible);

        // The previous line is full, so the current line continues it.
        if (sameFont && normalGap
            && FillsLine(prev, cur, maxRight)
            && ContinuesBelow(prev, cur, prevStartsParagraph, tolerance))
        {
            return false;
        }

        // The current line continues the previous one at the top of the next column.
        if (sameFont && lineGap < -size && cur.Left >= prev.Right && FillsLine(prev, cur, prevMaxRight))
        {
            return false;
        }

        return otherBlock
               || !normalGap
               || !sameSize
               || prev.Bold != cur.Bold
               || prev.Capitals != cur.Capitals
               || cur.ListLabel
               || IsShifted(prev, cur, prevStartsParagraph, tolerance);
    }

    private static bool SimilarSize(double a, double b, bool lenient)
    {
        // Sizes must match exactly unless lenient. Lenient allows 15% of the larger size: 10 and
        // 11.5 pass, because 1.5 <= 1.725.
        return a == b || lenient && Math.Abs(a - b) <= 0.15 * Math.Max(a, b);
    }

    /// <summary>
    /// True if the previous line ends in a hyphen, or the current line's first word would not
    /// have fitted at the end of the previous line.
    /// </summary>
    private static bool FillsLine(Shape prev, Shape cur, double maxRight)
    {
        // 0.45 * size stands in for a space, and 0.5 * size is slack at the margin. For example,
        // at size 10 with Right 400, first word 60 and maxRight 470, 464.5 is not > 465, so the
        // word would have fitted and the line is not full.
        return prev.EndsInHyphen
               || prev.Right + 0.45 * prev.Size + cur.FirstWordWidth > maxRight - 0.5 * prev.Size;
    }

    /// <summary>
    /// True if the current line starts at (or left of) the previous line's left edge or text start
    /// and overlaps it horizontally.
    /// </summary>
    private static bool ContinuesBelow(Shape prev, Shape cur, bool prevStartsParagraph, double tolerance)
    {
        // After a paragraph start, any left position is accepted, so an indented first line does
        // not block continuation. Matching TextLeft accepts hanging list text.
        if (cur.Left <= prev.Left + tolerance || prevStartsParagraph
            || Math.Abs(cur.Left - prev.TextLeft) <= tolerance)
        {
            if (cur.Left < prev.Right)
            {
                return cur.Right > prev.Left;
            }
        }
        return false;
    }

    /// <summary>
    /// True if the current line is neither left-, right- nor centre-aligned with the previous one.
    /// </summary>
    private static bool IsShifted(Shape prev, Shape cur, bool prevStartsParagraph, double tolerance)
    {
        // Any of left, right or centre alignment within tolerance means no shift. Centre alignment
        // compares the midpoints.
        if (Math.Abs(cur.Left - prev.Left) <= tolerance) return false;
        if (Math.Abs(cur.Right - prev.Right) <= tolerance
            || Math.Abs(cur.Left + cur.Right - prev.Left - prev.Right) / 2 <= tolerance)
        {
            return false;
        }
        // A line that moves left after an indented first line is treated as the body of that
        // paragraph.
        if (prevStartsParagraph && cur.Left < prev.Left) return false;
        return !prev.ListLabel || !(Math.Abs(cur.Left - prev.TextLeft) <= tolerance);
    }

    /// <summary>
    /// Accepts subsequent lines of the same size that overlap horizontally, with a baseline
    /// distance (rounded to 0.5) of more than 0.5*Size and less than 3*Size.
    /// </summary>
    /// <returns>The size and the distance, or null.</returns>
    private static (double, double)? CalculateLineHeight(Shape prev, Shape cur)
    {
        if (!prev.Horizontal || !cur.Horizontal) return null;
        // Exact equality is workable because FromLines rounds sizes to 0.5.
        if (prev.Size != cur.Size) return null;
        if (cur.Left >= prev.Right) return null;
        if (cur.Right <= prev.Left) return null;
        // Rounding to 0.5 lets jittered baselines group together. For example, 13.76 becomes 14.0.
        // Math.Round sends exact halves to even: 13.25 becomes 13.0.
        var distance = Math.Round((prev.Baseline - cur.Baseline) / 0.5) * 0.5;
        // Lines above the previous one give a negative distance and are rejected.
        if (!(distance > 0.5 * prev.Size)) return null;
        if (!(distance < 3 * prev.Size)) return null;
        return (prev.Size, distance);
    }

    private static bool AlmostEqual(double a, double b)
    {
        return Math.Abs(a - b) <= 0.1 * Math.Max(a, b);
    }

    /// <summary>
    /// Picks, per size, the most frequent line height (the smallest one on a tie).
    /// </summary>
    private static Dictionary<double, double> TypicalLineHeights(IEnumerable<(double, double)?> gaps)
    {
        // Null gaps are dropped before grouping.
        return gaps.OfType<(double, double)>()
            .GroupBy(x => x.Item1)
            .ToDictionary(g => g.Key, g => g
                .GroupBy(x => x.Item2)
                .OrderByDescending(x => x.Count())
                .ThenBy(x => x.Key)
                .First().Key);
    }

    /// <summary>
    /// Checks whether the text looks like a list identifier
    /// (e.g. "(1)", "[a]", "iv.", "11)" — up to three digits, or one letter followed by
    /// roman-numeral letters, closed by punctuation).
    /// </summary>
    internal static bool IsListIdentifier(string word)
    {
        // A single character cannot hold both content and a closing mark.
        if (word.Length < 2) return false;
        // An opening bracket ('(' or '[') is skipped.
        var first = word[0];
        var start = first == '(' || first == '[' ? 1 : 0;
        var letters = 0;
        var digits = 0;
        var closed = false;
        foreach (var c in word.Skip(start))
        {
            if (char.IsLetter(c))
            {
                // Any first letter; further letters only as roman numerals.
                if ((++letters == 1 || c is 'i' or 'v' or 'x') && letters <= 6)
                {
                    continue;
                }
                return false;
            }
            if (char.IsDigit(c))
            {
                // Limit how many digits we accept as an identifier (we don't want to accept "1984")
                if (++digits <= 3)
                {
                    continue;
                }
                return false;
            }
            // Only the last character decides the result, so the word must end in ')', '.' or ']'.
            // Inner punctuation is allowed, as in "1.2.".
            closed = c is ')' or '.' or ']' && letters + digits > 0;
            if (!closed)
            {
                return false;
            }
        }
        return closed;
    }

    /// <summary>A line of words on a page.</summary>
    /// <param name="Words">The words of the line.</param>
    /// <param name="Block">The text block the line belongs to.</param>
    public sealed record Line(IReadOnlyList<Word> Words, int Block);

    private sealed record Shape(
        int[] Blocks,
        bool Horizontal,
        double Left,
        double Right,
        double TextLeft,
        double Baseline,
        double Size,
        string Font,
        string FirstFont,
        double FirstSize,
        string LastFont,
        double LastSize,
        bool Bold,
        bool Capitals,
        bool ListLabel,
        bool EndsInHyphen,
        double FirstWordWidth,
        bool Invisible)
    {
        private static readonly string[] BoldMarkers = ["Bold", "Black", "Heavy", "Semibold", "Demi"];

        /// <summary>
        /// Builds a <see cref="Shape"/> from one or more lines.
        /// </summary>
        /// <param name="lines">
        /// The lines of the scope. When there are several, their words are merged in x order and
        /// the extent computed here is the union across all of them.
        /// </param>
        /// <returns>A <see cref="Shape"/> describing the scope.</returns>
        public static Shape FromLines(IReadOnlyList<Line> lines)
        {
            var blocks = lines.Select(l => l.Block).Distinct().ToArray();

            IReadOnlyList<Word> words;
            if (lines.Count != 1)
            {
                // Words are sorted by x so that the first and last words and letters follow page
                // order across the merged lines.
                words = [.. lines.SelectMany(l => l.Words).OrderBy(w => w.BoundingBox.Left)];
            }
            else
            {
                words = lines[0].Words;
            }

            var letters = words.SelectMany(w => w.Letters).Where(l => !string.IsNullOrWhiteSpace(l.Value))
                .ToList();
            // With no visible letters or any non-horizontal word, a zeroed shape is returned.
            // Callers read only Blocks and Horizontal from it.
            if (letters.Count <= 0 || !words.All(w => w.TextOrientation == TextOrientation.Horizontal))
            {
                return new Shape(blocks, false, 0, 0, 0, 0, 0,
                    "", "", 0, "", 0, false, false, false, false, 0, false);
            }

            var listLabelEnd = ListLabelEnd(words);
            var baselines = letters.Select(l => l.StartBaseLine.Y).Order().ToList();
            // Sizes are rounded to 0.5 before the mode, so small variations do not split the vote.
            var dominantSize = Mode(letters.Select(l => Math.Round(l.PointSize / 0.5) * 0.5));
            var medianHeight = letters.Select(l => l.BoundingBox.Height).Order().ElementAt(letters.Count / 2);
            // When the point sizes are implausibly small for the glyph heights, estimate the size from the heights.
            var sizeFromHeight = dominantSize < 0.5 * medianHeight;
            if (sizeFromHeight)
            {
                dominantSize = Math.Round(medianHeight / 0.7 / 0.5) * 0.5;
            }

            var left = words.Min(w => w.BoundingBox.Left);
            var right = words.Max(w => w.BoundingBox.Right);
            // If the label takes up every word, textLeft falls back to the line's left edge.
            var textLeft = listLabelEnd > 0 && listLabelEnd < words.Count
                ? words[listLabelEnd].BoundingBox.Left
                : words.Min(w => w.BoundingBox.Left);
            var baseline = baselines[baselines.Count / 2];
            var size = dominantSize;
            var font = Mode(letters.Select(l => l.FontName ?? ""));
            var firstFont = letters[0].FontName ?? "";
            // First and last sizes follow the height estimate when it was used, so they stay
            // comparable with Size.
            var firstSize = LetterSize(letters[0]);
            var lastFont = letters[^1].FontName ?? "";
            var lastSize = LetterSize(letters[^1]);
            // Bold requires every letter to be bold.
            var bold = letters.All(IsBold);
            var capitals = HasCapitals(words);
            var listLabel = listLabelEnd > 0;
            var endsInHyphen = letters[^1].Value is "-" or "‐" or "\u00AD";
            var firstWordWidth = words[0].BoundingBox.Width;
            // Invisible means more than half the letters use a rendering mode with neither fill
            // nor stroke.
            var invisible = letters.Count(l => l.RenderingMode is TextRenderingMode.Neither
                or TextRenderingMode.NeitherClip) * 2 > letters.Count;

            return new Shape(blocks, true, left, right, textLeft,
                baseline, size, font, firstFont, firstSize, lastFont, lastSize, bold, capitals, listLabel,
                endsInHyphen, firstWordWidth, invisible);

            double LetterSize(Letter letter) =>
                sizeFromHeight ? dominantSize : Math.Round(letter.PointSize / 0.5) * 0.5;
        }

        private static T Mode<T>(IEnumerable<T> values)
        {
            // OrderByDescending is stable, so on a tie the value seen first wins.
            return values
                .GroupBy(v => v)
                .OrderByDescending(g => g.Count())
                .First()
                .Key;
        }

        private static bool IsBold(Letter letter)
        {
            if (letter.FontDetails?.IsBold ?? false)
            {
                return true;
            }
            var fontName = letter.FontName;
            return fontName != null
                   && BoldMarkers.Any(m => fontName.Contains(m, StringComparison.OrdinalIgnoreCase));
        }

        private static bool HasCapitals(IReadOnlyList<Word> words)
        {
            // Capitals need at least one word of two or more letters made only of letters and the
            // listed punctuation, and no lowercase letter in any word.
            if (words.Any(w => w.Text.Count(char.IsLetter) >= 2
                               && w.Text.All(c => char.IsLetter(c)
                                                  || c is '&' or '\'' or ',' or '-' or '.' or ':' or '’')))
            {
                return !words.Any(w => w.Text.Any(char.IsLower));
            }
            return false;
        }

        /// <summary>Number of leading words that form a bullet or list identifier; 0 if none.</summary>
        private static int ListLabelEnd(IReadOnlyList<Word> words)
        {
            if (words[0].Text is { Length: 1 } s && IsBullet(s[0]))
            {
                return 1;
            }

            var text = "";
            // Joining up to three words catches labels split into separate words, such as "(",
            // "1", ")". The return value is how many words the label uses.
            for (var i = 0; i < Math.Min(words.Count, 3); i++)
            {
                text += words[i].Text;
                if (IsListIdentifier(text))
                {
                    return i + 1;
                }
            }

            return 0;
        }

        private static bool IsBullet(char c)
        {
            // Any private-use character also counts as a bullet.
            return c
                is '*'
                or '·'
                or '–'
                or '•'
                or '‣'
                or '⁃'
                or '■'
                or '□'
                or '▪'
                or '▫'
                or '○'
                or '●'
                or '◦'
                || char.GetUnicodeCategory(c) == UnicodeCategory.PrivateUse;
        }
    }
}
