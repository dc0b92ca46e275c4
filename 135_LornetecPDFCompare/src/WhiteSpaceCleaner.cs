using Lornetec.PDF.Compare.Changes;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Compare;

/// <summary>
/// This class is used once changes are calculated. It marks changes that only concern whitespace as ignored.
/// </summary>
public static class WhiteSpaceCleaner
{
    /// <summary>
    /// Returns the given <code>Change</code>s, where changes that only occur due to whitespace are made 'Ignored'.
    /// A replace of whitespace by whitespace is always ignored.<br />
    /// An insert or delete of whitespace is ignored, unless it is a single character between two 'Match' changes
    /// that splits or joins words, judged by the position of the neighbouring text on the page.
    /// </summary>
    /// <param name="changes"></param>
    /// <returns></returns>
    public static IEnumerable<Change> IgnoreWhiteSpaceOnlyChanges(IList<Change> changes)
    {
        // skip if there are no changes
        if (!changes.Any()) yield break;

        // The first change is classified alone, without neighbours, so only the whitespace tests
        // apply to it.
        var first = changes.First();

        // the first change has no change before it, so whitespace only changes are ignored directly
        yield return IsWhiteSpaceOnlyReplace(first) || IsWhiteSpaceOnlyInsertOrDelete(first) ? first.AsIgnored() : first;

        // Each current change here is seen with both a before and an after neighbour. The first
        // and last changes are handled outside this loop, so no change is yielded twice.
        foreach (var (before, current, after) in changes.SelectTriplewise())
        {
            // Changes that are already ignored pass through unchanged.
            if (current.Kind is Change.ChangeKind.IgnoredChange)
            {
                yield return current;
                continue;
            }

            // replace changes with whitespace on both sides
            if (IsWhiteSpaceOnlyReplace(current))
            {
                yield return current.AsIgnored();
                continue;
            }

            // when not a whitespace insert or delete, or when the before/after changes are not 'match' types
            if (
                !IsWhiteSpaceOnlyInsertOrDelete(current) ||
                before.Kind != Change.ChangeKind.Match ||
                after.Kind != Change.ChangeKind.Match
            )
            {
                // Kept as is: either it is not whitespace-only, or a neighbour is not a Match, so
                // the page positions cannot be compared.
                yield return current;
                continue;
            }

            // insert, delete changes of more than a single whitespace character will be ignored
            if (
                current.Kind == Change.ChangeKind.Insert && ((current.RightText?.Length ?? 0) != 1) ||
                current.Kind == Change.ChangeKind.Delete && ((current.LeftText?.Length ?? 0) != 1)
            )
            {
                // A null text counts as length 0, so an empty insert or delete is also ignored
                // here.
                yield return current.AsIgnored();
                continue;
            }

            // whitespace next to whitespace does not split or join words
            var beforeLastChar = before.Text?.Last() ?? ' ';
            // A null neighbour text falls back to a space, which makes the change ignored below.
            var afterFirstChar = after.Text?.First() ?? ' ';
            // If the neighbouring text already ends or starts with whitespace, adding or removing
            // one more character cannot split or join a word.
            if (char.IsWhiteSpace(beforeLastChar) || char.IsWhiteSpace(afterFirstChar))
            {
                yield return current.AsIgnored();
                continue;
            }

            // Find whether the surrounding text is positioned such that the whitespace is in fact a change
            var beforeRectLeft = GetLastRectangleInformation(before.LeftRegion);
            var beforeRectRight = GetLastRectangleInformation(before.RightRegion);
            // Only the first rectangle of the after region is read, and the last rectangle of the
            // before region. Together they give the edges around the gap.
            var afterRectLeft = after.LeftRegion?.Rectangles[0];
            var afterRectRight = after.RightRegion?.Rectangles[0];

            // Without all four rectangles the gap cannot be measured, so the change is ignored.
            if (beforeRectLeft == null || afterRectLeft == null || beforeRectRight == null || afterRectRight == null)
            {
                yield return current.AsIgnored();
                continue;
            }

            RectangleInformation closerLeftBefore, closerLeftAfter, closerRightBefore, closerRightAfter;
            // The side where the space exists is compared with the side where it does not. For an
            // insert, the right document holds the space.
            if (current.Kind == Change.ChangeKind.Insert)
            {
                // The whitespace was inserted on the right side
                closerLeftBefore = beforeRectRight;
                closerLeftAfter = afterRectRight;
                closerRightBefore = beforeRectLeft;
                closerRightAfter = afterRectLeft;
            }
            else
            {
                // The whitespace was deleted from the left side
                closerLeftBefore = beforeRectLeft;
                closerLeftAfter = afterRectLeft;
                closerRightBefore = beforeRectRight;
                closerRightAfter = afterRectRight;
            }

            // These scores are taken as text heights in points. Values outside 5 to 40 are treated
            // as unreliable geometry.
            var scoreBefore = closerLeftBefore.Bottom - closerLeftAfter.Top;
            var scoreAfter = closerRightBefore.Bottom - closerRightBefore.Top;
            // Heights must lie between 5 and 40 points
            if (!(5 <= scoreBefore && scoreBefore <= 40 && 5 <= scoreAfter && scoreAfter <= 40))
            {
                yield return current.AsIgnored();
                continue;
            }

            // Close by
            var xDistanceBefore = closerLeftAfter.Left - closerLeftBefore.Right;
            var xDistanceAfter = closerRightAfter.Left - closerRightBefore.Right;
            // The change is ignored unless the gap on the spaced side is more than 1.5 times the
            // other gap. For example, gaps of 3 and 2 give 3 <= 3, so the change is ignored.
            if (xDistanceBefore <= xDistanceAfter * 1.5)
            {
                yield return current.AsIgnored();
                continue;
            }

            // Reasonably close by on one side, a visible gap on the other
            if (!(xDistanceAfter <= 2.5 && 1 <= xDistanceBefore))
            {
                yield return current.AsIgnored();
                continue;
            }

            // The single space visibly splits or joins words, so it remains a real change.
            yield return current;
        }

        // Last() reads the list again after the loop. A one-element list yields its only change
        // just once, because last is then the same object as first.
        var last = changes.Last();
        // catch the edge case: the last change has not yet been checked
        if (!ReferenceEquals(last, first))
            yield return IsWhiteSpaceOnlyReplace(last) || IsWhiteSpaceOnlyInsertOrDelete(last) ? last.AsIgnored() : last;
    }

    private static bool IsWhiteSpaceOnlyInsertOrDelete(Change c)
    {
        // Any kind outside the listed values throws, so a newly added ChangeKind must be handled
        // here.
        return c.Kind switch
        {
            Change.ChangeKind.Insert => c.RightText?.All(char.IsWhiteSpace) ?? true,
            Change.ChangeKind.Delete => c.LeftText?.All(char.IsWhiteSpace) ?? true,
            Change.ChangeKind.Match or Change.ChangeKind.Replace or Change.ChangeKind.IgnoredChange => false,
            _ => throw new InvalidOperationException(nameof(Change.Kind))
        };
    }

    private static bool IsWhiteSpaceOnlyReplace(Change c)
    {
        // A null side counts as whitespace. A replace with both sides null is therefore ignored.
        return c.Kind == Change.ChangeKind.Replace && (c.LeftText?.All(char.IsWhiteSpace) ?? true) &&
               (c.RightText?.All(char.IsWhiteSpace) ?? true);
    }

    internal static RectangleInformation? GetLastRectangleInformation(RegionInformation? c)
    {
        // Throws if the region exists but has no rectangles. A null region gives null.
        return c?.Rectangles[^1];
    }
}
