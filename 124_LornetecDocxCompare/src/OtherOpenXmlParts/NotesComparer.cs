/*
 * Builds the footnote and endnote parts of the revision document from the note references recorded
 * in the comparison state. Each public entry point checks for cancellation and merges namespace
 * declarations from the left and right note parts into the revision part. It then handles deleted
 * notes, inserted notes and matched pairs, in that order. Deleted notes take their children
 * through XElementDeleter, inserted notes through XElementInserter, and matched pairs are merged
 * by XElementComparer. Each result is added to the revision document's notes, and for inserted and
 * matched notes it replaces the note stored under the right-hand id.
 */
using System.Linq;
using Lornetec.Docx.Compare.Diff;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.OtherOpenXmlParts;

internal static class NotesComparer
{
    public static void CompareFootnotes(ComparisonState state)
    {
        // Cancellation is checked once here, not between individual notes, so a long run of notes
        // is not interrupted midway.
        state.CancellationToken?.ThrowIfCancellationRequested();

        // The namespace merge runs only when deleted or matched references exist, the cases that
        // bring left-hand content into the revision part; with only insertions it is skipped. Both
        // parts are asserted present whenever this branch runs.
        if (state.FootnotesState.DeletedReferences.Count > 0 ||
            state.FootnotesState.MatchingReferences.Count > 0
        )
        {
            var leftPart = state
                .LeftDocument
                .MainDocxPart
                .FootnotesPart
                .AssertNotNull()
                .XRoot;

            var rightPart = state.RightDocument
                .MainDocxPart
                .FootnotesPart
                .AssertNotNull()
                .XRoot;

            var mergedPart = state.RevisionDocument.MainDocxPart.FootnotesPart.XRoot;
            DocxUtils.MergeNamespaceDeclarations(leftPart, rightPart, mergedPart);
        }

        // Deleted ids are asserted absent from the right document and inserted ids absent from the
        // left, so the first two passes touch disjoint ids before matched pairs are merged.
        CompareDeletedFootnotes(state);
        CompareInsertedFootnotes(state);
        CompareMatchedFootnotes(state);
    }

    private static void CompareMatchedFootnotes(ComparisonState state)
    {
        // Distinct collapses repeated pairs, so a note referenced twice with the same ids, e.g.
        // (2, 2) twice, is compared and written once.
        foreach (var (leftRef, rightRef) in
                 state.FootnotesState.MatchingReferences.Distinct())
        {
            // The boolean results are ignored; AssertNotNull on the out values below is what fails
            // when either note is missing.
            state.LeftDocument.MainDocxPart.TryGetFootnoteById(leftRef, out var left);
            state.RightDocument.MainDocxPart.TryGetFootnoteById(rightRef, out var right);

            var footnote = XElementComparer.Compare(
                left.AssertNotNull(),
                right.AssertNotNull(),
                state.LeftDocument.MainDocxPart.FootnotesPart,
                state.RightDocument.MainDocxPart.FootnotesPart,
                state.RevisionDocument.MainDocxPart.FootnotesPart,
                state
            );

            // The merged note is stored under the right-hand id: for a pair (3, 5), revision note
            // 5 is removed and replaced by the comparison result.
            state.RevisionDocument.MainDocxPart.RemoveFootnote(rightRef);
            state.RevisionDocument.MainDocxPart.AddFootnote(footnote);
        }
    }

    private static void CompareInsertedFootnotes(ComparisonState state)
    {
        foreach (var rightRef in state.FootnotesState.InsertedReferences.Distinct())
        {
            // An inserted reference must name a note that exists in the right document.
            Assert.That(
                state
                    .RightDocument
                    .MainDocxPart
                    .TryGetFootnoteById(rightRef, out var right),
                "footnote doesn't exists"
            );

            // The id must not also exist on the left, otherwise an inserted note and a left note
            // would share one id in the revision.
            Assert.That(
                !state
                    .LeftDocument
                    .MainDocxPart
                    .TryGetFootnoteById(rightRef, out _),
                "right and left document have conflicting footnote ids!"
            );

            // Working on a clone keeps the right document's note unchanged while its children are
            // replaced with the inserter's output.
            var newFootnote = right.Clone();
            var children = XElementInserter.InsertChildren(
                newFootnote,
                state.RightDocument.MainDocxPart.FootnotesPart,
                state.RevisionDocument.MainDocxPart.FootnotesPart,
                state
            );

            // ReSharper disable once PossibleMultipleEnumeration
            newFootnote.ReplaceNodes(children);

            // Remove before add so the revision ends up with exactly one note under this id.
            state.RevisionDocument.MainDocxPart.RemoveFootnote(rightRef);
            state.RevisionDocument.MainDocxPart.AddFootnote(newFootnote);
        }
    }

    private static void CompareDeletedFootnotes(ComparisonState state)
    {
        // Each deleted id is handled once even if referenced repeatedly.
        foreach (var leftRef in state.FootnotesState.DeletedReferences.Distinct())
        {
            Assert.That(
                state
                    .LeftDocument
                    .MainDocxPart
                    .TryGetFootnoteById(leftRef, out var left),
                "footnote doesn't exists"
            );

            // A deleted id must be absent from the right document, which lets the result below be
            // added without removing an existing note.
            Assert.That(
                !state
                    .RightDocument
                    .MainDocxPart
                    .TryGetFootnoteById(leftRef, out _),
                "right and left document have conflicting footnote ids!"
            );

            var children =
                XElementDeleter.DeleteChildren(
                    left,
                    state.LeftDocument.MainDocxPart.FootnotesPart,
                    state.RevisionDocument.MainDocxPart.FootnotesPart,
                    state
                );

            // The left note's element is copied without its content, then filled with the children
            // returned by the deleter.
            var result = left.CloneWithoutChildren();
            result.Add(children);

            // Unlike the inserted and matched paths, no RemoveFootnote precedes this add.
            state.RevisionDocument.MainDocxPart.AddFootnote(result);
        }
    }


    public static void CompareEndnotes(ComparisonState state)
    {
        // Same flow as CompareFootnotes, applied to the endnotes parts.
        state.CancellationToken?.ThrowIfCancellationRequested();

        if (state.EndnotesState.DeletedReferences.Count > 0 ||
            state.EndnotesState.MatchingReferences.Count > 0
        )
        {
            // No AssertNotNull here: the endnotes parts are dereferenced directly when deleted or
            // matched endnote references exist.
            var leftPart = state
                .LeftDocument
                .MainDocxPart
                .EndnotesPart
                .XRoot;

            var rightPart = state.RightDocument
                .MainDocxPart
                .EndnotesPart
                .XRoot;

            var mergedPart = state.RevisionDocument.MainDocxPart.EndnotesPart.XRoot;
            DocxUtils.MergeNamespaceDeclarations(leftPart, rightPart, mergedPart);
        }

        // Same pass order as for footnotes: deleted, inserted, then matched.
        CompareDeletedEndnotes(state);
        CompareInsertedEndnotes(state);
        CompareMatchedEndnotes(state);
    }

    private static void CompareMatchedEndnotes(ComparisonState state)
    {
        // Distinct pairs, so each (left, right) endnote pair is compared once.
        foreach (var (leftRef, rightRef) in
                 state.EndnotesState.MatchingReferences.Distinct())
        {
            state.LeftDocument.MainDocxPart.TryGetEndnoteById(leftRef, out var left);
            state.RightDocument.MainDocxPart.TryGetEndnoteById(rightRef, out var right);

            var endnote = XElementComparer.Compare(
                left.AssertNotNull(),
                right.AssertNotNull(),
                state.LeftDocument.MainDocxPart.EndnotesPart,
                state.RightDocument.MainDocxPart.EndnotesPart,
                state.RevisionDocument.MainDocxPart.EndnotesPart,
                state
            );

            // Replaces the revision endnote under the right-hand id with the merged result.
            state.RevisionDocument.MainDocxPart.RemoveEndnote(rightRef);
            state.RevisionDocument.MainDocxPart.AddEndnote(endnote);
        }
    }

    private static void CompareInsertedEndnotes(ComparisonState state)
    {
        foreach (var rightRef in state.EndnotesState.InsertedReferences.Distinct())
        {
            Assert.That(
                state
                    .RightDocument
                    .MainDocxPart
                    .TryGetEndnoteById(rightRef, out var right),
                "endnote doesn't exists"
            );

            // The inserted endnote id must be absent from the left document.
            Assert.That(
                !state
                    .LeftDocument
                    .MainDocxPart
                    .TryGetEndnoteById(rightRef, out _),
                "right and left document have conflicting endnote ids!"
            );

            // Clone so the right document's endnote keeps its original children.
            var newEndnote = right.Clone();

            var children = XElementInserter.InsertChildren(
                newEndnote,
                state.RightDocument.MainDocxPart.EndnotesPart,
                state.RevisionDocument.MainDocxPart.EndnotesPart,
                state
            );

            // ReSharper disable once PossibleMultipleEnumeration
            newEndnote.ReplaceNodes(children);

            // Removal first leaves one endnote per id in the revision.
            state.RevisionDocument.MainDocxPart.RemoveEndnote(rightRef);
            state.RevisionDocument.MainDocxPart.AddEndnote(newEndnote);
        }
    }

    private static void CompareDeletedEndnotes(ComparisonState state)
    {
        foreach (var leftRef in state.EndnotesState.DeletedReferences.Distinct())
        {
            Assert.That(
                state
                    .LeftDocument
                    .MainDocxPart
                    .TryGetEndnoteById(leftRef, out var left),
                "endnote doesn't exist"
            );

            // The deleted endnote id must be absent from the right document.
            Assert.That(
                !state
                    .RightDocument
                    .MainDocxPart
                    .TryGetEndnoteById(leftRef, out _),
                "right and left document have conflicting endnote ids!"
            );

            var children =
                XElementDeleter.DeleteChildren(
                    left,
                    state.LeftDocument.MainDocxPart.EndnotesPart,
                    state.RevisionDocument.MainDocxPart.EndnotesPart,
                    state
                );

            // The left endnote is copied without children, then given the deleter's output, and
            // added without a prior removal.
            var result = left.CloneWithoutChildren();
            result.Add(children);

            state.RevisionDocument.MainDocxPart.AddEndnote(result);
        }
    }
}
