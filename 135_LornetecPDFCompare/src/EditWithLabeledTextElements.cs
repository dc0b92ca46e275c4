/*
 * Maps a diff's operation list onto the labeled text elements of the left and right documents and
 * turns the result into per-side edits for highlighting. GetLeftAndRightEdits slices each side's
 * text by the character span each operation covers, grouped by operation index.
 * GetGroupedTextElements pairs those groups into one OperationWithTextElements per operation.
 * InsertDeleteEquals then breaks each side's slice into runs that share a page and paragraph.
 * Split can further divide an edit at elements flagged as highlight split points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lornetec.Collections;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Ranges;
using Lornetec.Utilities.NetStandard.Tuples;
using Op = Lornetec.Collections.Op;

namespace Lornetec.PDF.Compare
{
    public class EditWithLabeledTextElements {
        public readonly MoveCapableEditType Type;
        /// <summary>
        /// Comes from IgnoreEditCheck in the public constructor, which also sees the other side's
        /// text; pieces made by Split always set it to true.
        /// </summary>
        public readonly bool ShouldHighlightEdit;
        public readonly Page Page;
        public readonly Paragraph Paragraph;
        public readonly ReadOnlyCollection<LabeledTextElement> LabeledTextElements;
        /// <summary>
        /// For edits built from GetGroupedTextElements this is the Move operation's Id, or -1 for
        /// any other operation.
        /// </summary>
        public readonly int MoveId;
        public override string ToString() {return LabeledTextElements.Select(x=>x.TextElement.Text).StringJoin("");}

        public EditWithLabeledTextElements(
            Op op,
            Side side,
            Page page,
            Paragraph paragraph,
            ReadOnlyCollection<LabeledTextElement> labeledTextElements,
            ReadOnlyCollection<LabeledTextElement> otherDelInsText,
            int moveId
        ) {
            Type = GetType(op, side);
            ShouldHighlightEdit = IgnoreEditCheck.ShouldUseEditForHighlight(op, labeledTextElements, otherDelInsText);
            Page = page;
            Paragraph = paragraph;
            LabeledTextElements = labeledTextElements;
            MoveId = moveId;
        }

        public static (EditWithLabeledTextElements[] left, EditWithLabeledTextElements[] right)
        GetLeftAndRightEdits(
            IEnumerable<Operation> operations,
            IEnumerable<LabeledTextElement> leftTextElements,
            IEnumerable<LabeledTextElement> rightTextElements
        ) {
            // The operations are turned into a list because GetGroupedTextElements indexes and
            // counts them and enumerates them once per side.
            OperationWithTextElements[] result = GetGroupedTextElements(
                operations.ToList(),
                leftTextElements,
                rightTextElements
            ).ToArray();
            // Both sides walk the same operation array, so each side's edits come out in operation
            // order. An operation with no text on one side still yields one empty edit on that
            // side.
            EditWithLabeledTextElements[] left = result.SelectMany(
                op => InsertDeleteEquals(op, Side.Left)
            ).ToArray();
            EditWithLabeledTextElements[] right = result.SelectMany(
                op => InsertDeleteEquals(op, Side.Right)
            ).ToArray();
            return (left, right);
        }

        private static IEnumerable<EditWithLabeledTextElements>
        InsertDeleteEquals(OperationWithTextElements operation, Side side){
            List<LabeledTextElement> textElements = new List<LabeledTextElement>();
            Page page = null;
            Paragraph paragraph = null;
            bool isFirst = true;
            ReadOnlyCollection<LabeledTextElement> sideTextElements =
                side == Side.Left ? operation.LeftTextElements : operation.RightTextElements;
            ReadOnlyCollection<LabeledTextElement> otherTextElements =
                side == Side.Left ? operation.RightTextElements : operation.LeftTextElements;

            // Consecutive elements are gathered into one edit until the page or paragraph changes.
            // For example, elements in paragraphs A, A, B give two edits, [A, A] and [B].
            foreach (LabeledTextElement element in sideTextElements) {
                if (isFirst) {
                    page = element.Page;
                    paragraph = element.Paragraph;
                    isFirst = false;
                } else if (!ReferenceEquals(element.Page, page) || !ReferenceEquals(element.Paragraph, paragraph)) {
                    yield return new EditWithLabeledTextElements(
                        operation.Op, side, page, paragraph, textElements.AsReadOnly(), otherTextElements, operation.MoveId
                    );
                    textElements = new List<LabeledTextElement>();
                    page = element.Page;
                    paragraph = element.Paragraph;
                }
                textElements.Add(element);
            }

            // Flushes the last run. If the side has no elements, this yields an edit with null
            // Page and Paragraph and an empty list.
            yield return new EditWithLabeledTextElements(
                operation.Op, side, page, paragraph, textElements.AsReadOnly(), otherTextElements, operation.MoveId
            );
        }

        private static IEnumerable<OperationWithTextElements>
        GetGroupedTextElements(
            IReadOnlyList<Operation> operations,
            IEnumerable<LabeledTextElement> leftTextElements,
            IEnumerable<LabeledTextElement> rightTextElements
        ) {
            // The groups are materialized before the enumerators below walk them alongside the
            // operation indexes.
            IEnumerable<IGrouping<int, LabeledTextElement>> leftGroups =
                GetEditsByOperationIndex(operations, Side.Left, leftTextElements).ToArray();
            IEnumerable<IGrouping<int, LabeledTextElement>> rightGroups =
                GetEditsByOperationIndex(operations, Side.Right, rightTextElements).ToArray();

            using IEnumerator<IGrouping<int, LabeledTextElement>> leftEnumerator = leftGroups.GetEnumerator();
            using IEnumerator<IGrouping<int, LabeledTextElement>> rightEnumerator = rightGroups.GetEnumerator();

            // This merge walk depends on group keys rising in operation order, which
            // GetEditsByOperationIndex produces because its overlaps follow operation order.
            IGrouping<int, LabeledTextElement> leftGroup = leftEnumerator.MoveNext() ? leftEnumerator.Current : null;
            IGrouping<int, LabeledTextElement> rightGroup = rightEnumerator.MoveNext() ? rightEnumerator.Current : null;

            for (int index = 0; index < operations.Count; index++) {
                List<LabeledTextElement> leftList;
                // An operation that covers no text on this side has no group, so it gets an empty
                // list and the enumerator stays on the current group.
                if (leftGroup != null && leftGroup.Key == index) {
                    leftList = leftGroup.ToList();
                    leftGroup = leftEnumerator.MoveNext() ? leftEnumerator.Current : null;
                } else {
                    leftList = new List<LabeledTextElement>();
                }

                List<LabeledTextElement> rightList;
                if (rightGroup != null && rightGroup.Key == index) {
                    rightList = rightGroup.ToList();
                    rightGroup = rightEnumerator.MoveNext() ? rightEnumerator.Current : null;
                } else {
                    rightList = new List<LabeledTextElement>();
                }

                // Every operation must cover some text on at least one side.
                Assert.That(leftList.Count + rightList.Count > 0, "leftList.Count + rightList.Count > 0");
                Operation operation = operations[index];
                int moveId = operation.Op == Op.Move ? ((Move)operation).Id : -1;
                yield return new OperationWithTextElements(operation.Op, leftList, rightList, moveId);
            }
        }

        private static IEnumerable<IGrouping<int, LabeledTextElement>>
        GetEditsByOperationIndex(
            IEnumerable<Operation> operations,
            Side side,
            IEnumerable<LabeledTextElement> textElements
        ) {
            // Each operation gets a length on this side: the Eq text for Op.Eq, otherwise Del on
            // the left or Ins on the right. Each range carries the operation's index.
            IEnumerable<Range<int, int>> operationGroups = operations.Indexed()
                .ToRanges(element => element.Value.Op == Op.Eq
                    ? element.Value.Eq.Length
                    : (side == Side.Left ? element.Value.Del : element.Value.Ins).Length,
                          element => element.Index);
            // Text elements get ranges sized by their text length, in the same character
            // coordinates as the operation ranges.
            IEnumerable<Range<int, LabeledTextElement>> textElementGroups = textElements.ToRanges(
                textElement => textElement.TextElement.Length
            );

            // Each overlap between an operation range and an element range becomes a slice of that
            // element, keyed by the operation index. For example, an element spanning [1,4) that
            // overlaps an operation on [2,3) gives a sub-element at offset 1 with length 1. One
            // element split across two operations lands in two groups.
            return
                from pair in operationGroups.RangeZip(
                    textElementGroups,
                    (overlap, operationRange, elementRange) => NotNullTuple.Create(
                        operationRange.AssertNotNull().Value,
                        elementRange.Value.LabeledSubElement(
                            overlap.Start - elementRange.Start,
                            overlap.Length()
                        )
                    )
                ).Values()
                group pair.Item2 by pair.Item1;
        }

        /// <summary>
        /// Divides an edit at elements that satisfy ShouldUseToSplitHighlight, producing highlight
        /// pieces with the same Type, Page and Paragraph.
        /// </summary>
        public IEnumerable<EditWithLabeledTextElements> Split() {
            // If every element is a split marker, the edit is returned unchanged rather than being
            // broken apart.
            if (LabeledTextElements.All(LabeledTextElementExtensions.ShouldUseToSplitHighlight)) {
                yield return this;
            } else {
                foreach (List<LabeledTextElement> item in LabeledTextElements.SplitOn(
                    static x=>x.ShouldUseToSplitHighlight()
                ).ToArray())  {
                    // Elements flagged ShouldIgnoreForHighlights are dropped, and pieces left
                    // empty yield no edit.
                    var nonEmpty = item.Where(x=>!x.ShouldIgnoreForHighlights()).ToList().AsReadOnly();
                    if(nonEmpty.Count == 0) continue;
                    yield return new EditWithLabeledTextElements(
                        Type,
                        Page,
                        Paragraph,
                        nonEmpty
                    );
                }
            }
        }

        /// <summary>
        /// Used only by Split, so the pieces skip the IgnoreEditCheck test and are always
        /// highlighted.
        /// </summary>
        private EditWithLabeledTextElements(
            MoveCapableEditType t,
            Page page,
            Paragraph paragraph,
            ReadOnlyCollection<LabeledTextElement> labeledTextElements
        ) {
            Type = t;
            ShouldHighlightEdit = true;
            Page = page;
            Paragraph = paragraph;
            LabeledTextElements = labeledTextElements;
        }


        /// <summary>
        /// Maps the operation to a side-specific type: DelIns becomes Delete on the left and Insert
        /// on the right, and Move becomes Move on the left and MoveTarget on the right. Any other
        /// Op throws.
        /// </summary>
        private static MoveCapableEditType GetType(Op op, Side side){
            return op switch {
                (Op.DelIns) => (side == Side.Left ? MoveCapableEditType.Delete : MoveCapableEditType.Insert),
                (Op.Eq) => MoveCapableEditType.Equal,
                (Op.Move) => (side == Side.Left ? MoveCapableEditType.Move : MoveCapableEditType.MoveTarget),
                _ => throw new ArgumentOutOfRangeException(nameof(op), op, null)
            };
        }
    }
}
