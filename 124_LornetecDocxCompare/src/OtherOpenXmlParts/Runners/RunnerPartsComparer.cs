/*
 * Writes the revision document's header and footer parts from pairs of left and right part ids
 * held in the comparison state. For each pair, the config's header or footer setting decides
 * between copying the right part as it is and running a full comparison. A part found only on the
 * right is emitted as insertions, and one found only on the left as deletions. A pair found on
 * both sides is diffed element by element. Each result replaces the root of the matching revision
 * part.
 */
using System.Runtime.CompilerServices;
using Lornetec.Docx.Compare.Diff;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.OtherOpenXmlParts.Runners;

/// <summary>
/// LeftId or RightId is null when that header or footer exists in only one document; RevisionId
/// names the revision part that receives the result.
/// </summary>
internal readonly record struct RunnerComparison(string? LeftId, string? RightId, string RevisionId);

internal static class RunnerPartsComparer
{
    public static void CompareHeaders(ComparisonState state)
    {
        foreach (var comparison in state.HeadersState.Comparisons)
        {
            // Checked once per pair, so cancellation takes effect between parts but not inside a
            // single part's comparison.
            state.CancellationToken?.ThrowIfCancellationRequested();

            // The flag is read inside the loop, so when it is off every pair still goes through
            // IgnoreRunnerChanges rather than being skipped.
            if (!state.Config.CompareHeaders)
            {
                IgnoreRunnerChanges(comparison, state);
                continue;
            }

            CompareRunners(comparison, state);
        }
    }

    public static void CompareFooters(ComparisonState state)
    {
        foreach (var comparison in state.FootersState.Comparisons)
        {
            state.CancellationToken?.ThrowIfCancellationRequested();

            if (!state.Config.CompareFooters)
            {
                IgnoreRunnerChanges(comparison, state);
                continue;
            }

            CompareRunners(comparison, state);
        }
    }

    /// <summary>
    /// With comparison turned off, the revision part gets a copy of the right root; a pair with
    /// only a left id leaves the revision part unchanged.
    /// </summary>
    private static void IgnoreRunnerChanges(RunnerComparison runnerComparison, ComparisonState state)
    {
        var (leftId, rightId, revisionId) = runnerComparison;

        Assert.That(leftId is not null || rightId is not null, "both runner ids are null!");

        var revisionRunner = state.RevisionDocument.MainDocxPart.GetPartById(revisionId);

        if (rightId is not null)
        {
            var rightRunner = state.RightDocument.MainDocxPart.GetPartById(rightId);
            revisionRunner.XRoot = rightRunner.XRoot!.AssertNotNull().Clone();
        }
    }

    private static void CompareRunners(RunnerComparison runnerComparison, ComparisonState state)
    {
        var (leftId, rightId, revisionId) = runnerComparison;

        Assert.That(leftId is not null || rightId is not null, "both runner ids are null!");

        var revisionRunner = state.RevisionDocument.MainDocxPart.GetPartById(revisionId);

        XElement revisionRoot;
        // Only the right document has this part, so its content is emitted as insertions.
        if (leftId is null)
        {
            var rightRoot = state.RightDocument.MainDocxPart.GetPartById(rightId!).XRoot!.AssertNotNull();

            // A part holding only one paragraph that contains nothing but properties makes this
            // return early, and the revision part's root is never replaced.
            if (IsEmptyParagraph(rightRoot))
            {
                return;
            }

            var rightRunner = state.RightDocument.MainDocxPart.GetPartById(rightId!);
            var insertedChildren = XElementInserter.InsertChildren(rightRoot, rightRunner, revisionRunner, state);
            // The revision root keeps the right root's name and attributes but takes the marked-up
            // children produced by the inserter.
            revisionRoot = rightRoot.CloneWithoutChildren().Also(it => it.Add(insertedChildren));
        }
        else if (rightId is null)
        {
            // Only the left document has this part, so its content is emitted as deletions.
            var leftRoot = state.LeftDocument.MainDocxPart.GetPartById(leftId).XRoot!.AssertNotNull();

            if (IsEmptyParagraph(leftRoot))
            {
                return;
            }

            var leftRunner = state.LeftDocument.MainDocxPart.GetPartById(leftId);
            var deletedChildren = XElementDeleter.DeleteChildren(leftRoot, leftRunner, revisionRunner, state);
            revisionRoot = leftRoot.CloneWithoutChildren().Also(it => it.Add(deletedChildren));
        }
        else
        {
            var leftRunner = state.LeftDocument.MainDocxPart.GetPartById(leftId);
            var rightRunner = state.RightDocument.MainDocxPart.GetPartById(rightId);

            var leftRoot = state.LeftDocument.MainDocxPart.GetPartById(leftId).XRoot!.AssertNotNull();
            var rightRoot = state.RightDocument.MainDocxPart.GetPartById(rightId).XRoot!.AssertNotNull();

            // Both trailing empty paragraphs are removed before diffing so they are not reported
            // as changes; the left one is then discarded.
            var (leftContent, leftExtraParagraph) = ExtractTrailingParagraph(leftRoot);
            var (rightContent, rightExtraParagraph) = ExtractTrailingParagraph(rightRoot);

            revisionRoot = XElementComparer.Compare(
                leftContent,
                rightContent,
                leftRunner,
                rightRunner,
                revisionRunner,
                state
            );

            // Only the right trailing paragraph is restored, after the merged content, so the part
            // still ends with a paragraph.
            if (rightExtraParagraph is not null)
            {
                revisionRoot.Add(rightExtraParagraph);
            }
        }

        // Reached by all three branches except the early returns for empty paragraphs.
        revisionRunner.XRoot = revisionRoot;
    }

    /// <summary>
    /// Body content parts (headers, footers) always need to end with a paragraph, due to Word
    /// corruption issues. We can't delete those paragraphs, so instead we remove the trailing
    /// empty paragraph from the inputs and append the right one after merging the two input roots.
    /// </summary>
    private static (XElement Content, XElement? TrailingParagraph) ExtractTrailingParagraph(IReadOnlyXElement root)
    {
        // Works on a clone, so removing the last element leaves the caller's root untouched.
        var cloned = root.Clone();
        var lastElement = cloned.Elements().LastOrDefault();


        // if no last element or last element is not an empty paragraph - nothing to move
        if (lastElement is null ||
            lastElement.Name != XNames.W.p ||
            lastElement.Descendants(XNames.W.r).Any())
        {
            // For example, a final w:p that contains a run, or a final table, stays in the content
            // and no trailing paragraph is returned.
            return (cloned, null);
        }

        // last element is empty paragraph - move it to revision
        lastElement.Remove();
        return (cloned, lastElement);
    }

    /// <summary>
    /// True only when the root has exactly one child element, a w:p, and that paragraph has no
    /// children other than w:pPr; a completely empty w:p also counts because All is true over no
    /// elements.
    /// </summary>
    private static bool IsEmptyParagraph(IReadOnlyXElement root)
    {
        var children = root.Elements().ToList();

        if (children.Count != 1 || root.Element(XNames.W.p) is not { } p)
        {
            return false;
        }

        return p.Elements().All(e => e.Name == XNames.W.pPr);
    }
}
