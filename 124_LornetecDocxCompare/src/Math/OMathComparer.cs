namespace Lornetec.Docx.Compare.Math;

using Lornetec.BipartiteMatching;
using Lornetec.Collections;
using Lornetec.Compare.Common;
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Math;
using static Lornetec.Docx.Model.Content.Revision;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

using CDIFF = Lornetec.CDiff.SuffixAutomaton;

internal static class OMathComparer {

    /// <summary>
    /// Converting the root diff must produce exactly one element, and Single throws otherwise.
    /// </summary>
    public static OMath Compare(OMath left, OMath right, RevisionAttrs attrs) =>
        ToDocxContent(Diff(left, right), attrs)
            .Select(m => (OMath)m)
            .Single();

    public static OMathParagraph Compare(OMathParagraph left, OMathParagraph right, RevisionAttrs attrs) =>
        ToDocxContent(Diff(left, right), attrs)
            .Select(m => (OMathParagraph)m)
            .Single();

    private static IEnumerable<IDocxContent> ToDocxContent(DiffMathNode diff, RevisionAttrs attrs) {
        // The right element is preferred, so matched and inserted nodes take their new form; a
        // deleted node has only its left element.
        var element = (diff.ElementRight ?? diff.ElementLeft).AssertNotNull();
        var rev = diff.ToRevision(attrs.Author, attrs.Date);

        // Case order matters: each guarded case with no revision must come before its unguarded
        // form, or it would never be reached.
        switch (element) {
            case MathText mathText when rev is null:
                foreach (var atom in CompareMathText(diff, attrs))
                    yield return atom;
                break;

            case MathText mathText: {
                var cloned = (MathText)mathText.Clone();
                yield return cloned.SetRevision(rev);
                break;
            }

            // For a container with no revision, the clone's own children are dropped and replaced
            // by the recursively converted child diffs, so nested changes show up in place.
            case DocxContentContainer container when rev is null: {
                var cloned = (DocxContentContainer)container.Clone();

                cloned.Elements().Remove();
                cloned.Add(diff.Children.SelectMany(child => ToDocxContent(child, attrs)));

                yield return cloned;
                break;
            }

            // A container with a revision is kept whole, and the revision is set on the clone only
            // if the clone implements IRevisionPropagator.
            case DocxContentContainer container: {
                var cloned = (DocxContentContainer)container.Clone();

                if (cloned is IRevisionPropagator propagator)
                    propagator.SetRevision(rev);
                yield return cloned;
                break;
            }

            case { } z when z.IsZeroWeightNode():
                yield return z.Clone();
                break;

            default: throw new MathCompareException("unreachable!");
        }
    }

    private static IEnumerable<IDocxContent> CompareMathText(DiffMathNode diff, RevisionAttrs attrs) {
        // Both sides must be present, because the pieces take their style from the left text for
        // deletions and from the right text otherwise.
        var leftText  = (MathText)diff.ElementLeft.AssertNotNull();
        var rightText = (MathText)diff.ElementRight.AssertNotNull();

        var cdiff = CDIFF.BasicDiff(leftText.Value, rightText.Value);
        // Each op is either an equal run or a delete/insert pair.
        foreach (var op in cdiff.Values) {
            switch (op) {
                case Equal eq: {
                    var atom = new MathText(eq.Eq.ToString())
                        .SetStyle(rightText.Style)
                        .SetMathStyle(rightText.MathStyle);

                    yield return atom;
                    break;
                }

                case DelIns: {
                    // Empty halves are skipped so no empty runs are emitted; a deletion is always
                    // yielded before its insertion.
                    if (op.Del.Length > 0) {
                        var rev = new Delete(attrs.Author, attrs.Date);
                        var atom = new MathText(op.Del.ToString())
                            .SetRevision(rev)
                            .SetStyle(leftText.Style)
                            .SetMathStyle(leftText.MathStyle);

                        yield return atom;
                    }

                    if (op.Ins.Length > 0) {
                        var rev = new Insert(attrs.Author, attrs.Date);
                        var atom = new MathText(op.Ins.ToString())
                            .SetRevision(rev)
                            .SetStyle(rightText.Style)
                            .SetMathStyle(rightText.MathStyle);
                        yield return atom;
                    }

                    break;
                }

                default: throw new MathCompareException("unreachable code!");
            }
        }
    }

    private static DiffMathNode Diff<T>(T left, T right)
        where T : IDocxContent {
        // The context is built once from the two roots and shared by every recursive step for
        // encodings and scores.
        var context = new MathCompareContext<T>(left, right);
        return DiffElements(left, right, context);
    }

    private static DiffMathNode DiffElements<T>(IDocxContent a, IDocxContent b, MathCompareContext<T> c)
        where T : IDocxContent {
        Assert.That(a.GetType() == b.GetType(), $"left.GetType() == right.GetType()");
        // Text and zero-weight nodes are leaves whose node has null children; text is split by
        // characters later, in CompareMathText.
        if (a is MathText || a.IsZeroWeightNode())
            return new (a, b, null);

        if (a is not DocxContentContainer left || b is not DocxContentContainer right)
            throw new MathCompareException($"expected two containers but got {a.GetType()} and {b.GetType()}");

        // The positional pairing is tried first; null means the shapes differ, and the children
        // are then aligned by score instead.
        var noLca = TryDiffMatchingShape(left, right, c);
        if (noLca is not null)
            return noLca;

        var diffs = DiffChildren(left.Elements().ToList(), right.Elements().ToList(), c).ToList();
        return new (a, b, diffs);
    }

    private static DiffMathNode? TryDiffMatchingShape<T>(
        DocxContentContainer a, DocxContentContainer b,
        MathCompareContext<T> ctx)
        where T : IDocxContent {
        var contextLeft  = ctx.LeftEncoder.GetStringEncoding(a);
        var contextRight = ctx.RightEncoder.GetStringEncoding(b);
        // Both encodings must be equal, and the children must match one-to-one by count and by
        // type, before they are paired by position.
        if (!contextLeft.SequenceEqual(contextRight))
            return null;

        var ac = a.Elements().ToList();
        var bc = b.Elements().ToList();

        if (ac.Count != bc.Count)
            return null;

        if (ac.Zip(bc).Any(pair => pair.Item1.GetType() != pair.Item2.GetType()))
            return null;

        var diffs = ac.Zip(bc)
                      .Select(pair => DiffElements(pair.Item1, pair.Item2, ctx))
                      .ToList();

        return new (a, b, diffs);
    }

    private static IEnumerable<DiffMathNode> DiffChildren<T>(
        List<IDocxContent> left, List<IDocxContent> right,
        MathCompareContext<T> context)
        where T : IDocxContent {
        var scores = ScoreMatrix(left, right, context);
        var states = LcsTable(scores);

        // Backtrack walks from the end of both lists, so its path is reversed into document order.
        foreach (var (i, j) in Backtrack(scores, states).Reverse()) {
            var elementL = i is { } li ? left[li] : null;
            var elementR = j is { } ri ? right[ri] : null;

            // A matched pair recurses into DiffElements, which asserts both sides share a type; an
            // unmatched element becomes a node with the other side null.
            yield return (elementL, elementR) switch {
                ({ } l, { } r) => DiffElements(l, r, context),
                var z          => new (z.elementL, z.elementR, null),
            };
        }
    }

    private static int[,] ScoreMatrix<T>(
        List<IDocxContent> left, List<IDocxContent> right,
        MathCompareContext<T> context)
        where T : IDocxContent {
        var eq = new int[left.Count, right.Count];
        // Every left/right pair is scored, giving n times m Score calls.
        foreach (var (x, y) in Enumerable.Range(0, left.Count).Product(Enumerable.Range(0, right.Count)))
            eq[x, y] = context.Score(left[x], right[y]);

        return eq;
    }

    // This is a longest-common-subsequence dynamic programming algorithm.
    //
    // The dynamic programming algorithm is presented here: https://en.wikipedia.org/wiki/Longest_common_subsequence#LCS_length_table
    // and is modified to add up "scores" of matched elements instead of counting equal ones.
    private static int[,] LcsTable(int[,] eq) {
        // The table has one extra row and column of zeros, so empty prefixes score zero. Example:
        // a single pair scoring 3 gives score[1,1] = max(0, 0, 0 + 3) = 3. If either list is
        // empty, the loops don't run and the table stays all zero.
        var width  = eq.GetLength(0) + 1;
        var height = eq.GetLength(1) + 1;

        var score = new int[width, height];
        for (var x = 1; x < width; x++)
        for (var y = 1; y < height; y++) {
            // eq is offset by (-1, -1).
            var left  = score[x,     y - 1];
            var up    = score[x - 1, y];
            var equal = score[x - 1, y - 1] + eq[x - 1, y - 1];

            score[x, y] = new[] { left, up, equal }.Max();
        }

        return score;
    }

    private static IEnumerable<(int? X, int? Y)> Backtrack(int[,] scores, int[,] dp) {
        // The walk starts at the bottom-right cell of dp; i and j count the left and right
        // elements still unconsumed.
        var i = scores.GetLength(0);
        var j = scores.GetLength(1);

        while (i > 0 && j > 0) {
            var values = scores[i - 1, j - 1];

            // A diagonal step is taken only when the pair scored above zero, so zero-score pairs
            // are never matched. On ties, consuming a right element (an insert) is preferred over
            // a left one. Example: one pair scoring 0 yields (null, 0) and then (0, null), which
            // reverses to a delete followed by an insert.
            if (dp[i, j] == dp[i - 1, j - 1] + values && values > 0) {
                i--;
                j--;
                yield return (i, j);
            } else if (dp[i, j] == dp[i, j - 1]) {
                j--;
                yield return (null, j);
            } else {
                i--;
                yield return (i, null);
            }
        }

        // Once one list is used up, the rest of the other is emitted unmatched; at most one of
        // these two loops does any work.
        while (j > 0) {
            j--;
            yield return (null, j);
        }

        while (i > 0) {
            i--;
            yield return (i, null);
        }
    }

    /// <summary>
    /// The author and date stamped on every Insert, Delete and node revision that the comparison
    /// creates.
    /// </summary>
    public record RevisionAttrs(string Author, string Date);

}
