/*
 * Decides whether a page's number candidates form a line-number column and returns their boxes. It
 * first tries each candidate of value 1, reading same-column candidates that count 1, 2, 3 and so
 * on, and accepts 15 or more. Failing that, it tries value 5 counting in fives and accepts 4 or
 * more; otherwise it returns null.
 */
using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.Tuner.Steps;

public static class LineNumberDetector
{
    public static HashSet<Rectangle>? Detect(List<LineNumberCandidate> candidates)
    {
        foreach (LineNumberCandidate c in candidates.Where(c => c.Value == 1))
        {
            List<LineNumberCandidate> found = AddIfFound(FindInSameColumn(c, candidates), 1);
            if (found.Count >= 15)
                return ToBBoxes(found);
        }

        foreach (LineNumberCandidate c in candidates.Where(c => c.Value == 5))
        {
            List<LineNumberCandidate> found1 = AddIfFound(FindInSameColumn(c, candidates), 5);
            if (found1.Count >= 4)
                return ToBBoxes(found1);
        }

        return null;
    }

    private static List<LineNumberCandidate> FindInSameColumn(
        LineNumberCandidate c,
        List<LineNumberCandidate> e) =>
        e.Where(c2 => c.MergedBBox.HorizontalOverlap(c2.MergedBBox) > 0)
            .OrderByDescending(c3 => c3.MergedBBox.Bottom)
            .ToList();

    private static List<LineNumberCandidate> AddIfFound(
        List<LineNumberCandidate> e, 
        int step)
    {
        var found = new List<LineNumberCandidate>();
        int next = step;
        // Where is lazy, so next is re-read for each item: for values 1, 2, 4, 3 with step 1 it
        // takes 1, 2, 3 and skips the 4. A gap stops growth, since later values never match.
        foreach (LineNumberCandidate c in e.Where(c => c.Value == next))
        {
            found.Add(c);
            next += step;
        }

        return found;
    }

    private static HashSet<Rectangle> ToBBoxes(List<LineNumberCandidate> c) =>
        new(c.Select(c => c.MergedBBox));
}
