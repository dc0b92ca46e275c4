/*
 * Collapses tracked-move markup in an operation stream into single move operations.
 * TransformMoveTokens runs first and lazily drops move range markers, turning deleted or inserted
 * runs inside an active MoveTo range into MoveSubOperations. Run puts that output into a list and
 * groups every MoveSubOperation by move name and normalised type. It then walks the list again,
 * emitting each group as one built move at the position of its first member while other operations
 * keep their order. Both methods are iterators, so no work is done and no type exception is thrown
 * until the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.Docx.ChangeList.Transforms
{
    internal static class MovesTransform
    {
        public static IEnumerable<IOperation> Run(IEnumerable<IOperation> operations)
        {
            // Token pass: turn runs inside MoveTo ranges into MoveSubOperations
            var tokenPassOperations = TransformMoveTokens(operations).ToList();

            // Group pass: merge all MoveSubOperations sharing a move name and move type into one move
            var byKey = tokenPassOperations
                .OfType<MoveSubOperation>()
                .GroupBy(g => (moveName: g.MoveName, type: NormaliseType(g.Type)))
                .ToDictionary(g => g.Key, g => g.AsImmutableList());

            // The list is walked a second time here; the ToList above lets the grouping see every
            // sub-operation before the first one is emitted.
            using var enumerator = tokenPassOperations.GetEnumerator();

            while (enumerator.MoveNext())
            {
                var current = enumerator.Current;

                if (!(current is MoveSubOperation move))
                {
                    yield return current;
                    continue;
                }

                var key = (moveName: move.MoveName, type: NormaliseType(move.Type));

                // A missing key means this group was already emitted and removed, so later members
                // are dropped. For example, A(MoveToDeletion, m1), X, B(MoveToInsertion, m1) share
                // key (m1, MoveTo) and yield Move(m1, [A, B]) followed by X.
                if (!byKey.TryGetValue(key, out var matchingMoves))
                {
                    continue;
                }

                // The author is taken from the first member of the group; the list passed along
                // holds every member in its original order.
                yield return OperationFactory.BuildMoveOperation(key.moveName, key.type, current.Author,
                    matchingMoves);
                // Removing the key stops each later member of the same move from producing a
                // duplicate move.
                byKey.Remove(key);
            }
        }

        private static (string moveName, OperationType type) NormaliseType(MoveSubOperation g) => (g.MoveName, NormaliseType(g.Type));

        /// <summary>
        /// MoveToDeletion and MoveToInsertion fold into MoveTo so both halves of a moved run land
        /// in one group, while MoveFrom stays a separate group; any non-move type throws.
        /// </summary>
        private static OperationType NormaliseType(OperationType type)
        {
            return type switch
            {
                OperationType.MoveFrom => OperationType.MoveFrom,
                OperationType.MoveTo => OperationType.MoveTo,
                OperationType.MoveToDeletion => OperationType.MoveTo,
                OperationType.MoveToInsertion => OperationType.MoveTo,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, "Expected a move type")
            };
        }

        /// <summary>
        /// Tracks the active <see cref="MoveToRangeStartToken"/> while iterating and drops the
        /// move range start and end tokens. Deleted and inserted runs inside an active MoveTo range
        /// are emitted as <see cref="OperationType.MoveToDeletion"/> and
        /// <see cref="OperationType.MoveToInsertion"/> sub-operations; a replacement inside such a
        /// range yields both. All other operations pass through unchanged.
        /// </summary>
        private static IEnumerable<IOperation> TransformMoveTokens(IEnumerable<IOperation> operations)
        {
            MoveToRangeStartToken activeMoveStart = null;

            using var enumerator = operations.GetEnumerator();

            while (enumerator.MoveNext())
            {
                var current = enumerator.Current;

                switch (current)
                {
                    case IUnaryOperation { Token: MoveToRangeStartToken startToken }:
                        // A new start replaces any earlier one that had no end, so ranges do not
                        // nest; the marker itself is not emitted.
                        activeMoveStart = startToken;
                        continue;

                    case IUnaryOperation { Token: MoveToRangeEndToken _ }:
                        activeMoveStart = null;
                        continue;

                    // MoveFrom markers are dropped but leave activeMoveStart untouched, so they
                    // neither open nor close a MoveTo range.
                    case IUnaryOperation { Token: MoveFromRangeStartToken _ }:
                    case IUnaryOperation { Token: MoveFromRangeEndToken _ }:
                        continue;

                    case IUnaryOperation { Type: OperationType.Deletion, Token: RunContentToken deletionRun }
                        when activeMoveStart != null:
                        yield return new MoveSubOperation(OperationType.MoveToDeletion, current.Author,
                            activeMoveStart.MoveName, deletionRun);
                        continue;

                    case IUnaryOperation { Type: OperationType.Insertion, Token: RunContentToken movedRun }
                        when activeMoveStart != null:
                        yield return new MoveSubOperation(OperationType.MoveToInsertion, current.Author,
                            activeMoveStart.MoveName, movedRun);
                        continue;

                    // This catch-all must follow the specific unary cases; it passes through
                    // deletions and insertions outside a MoveTo range and unary operations on
                    // non-run tokens.
                    case IUnaryOperation _:
                        yield return current;
                        continue;

                    // Matches only when both sides are run content inside an active range; any
                    // other replacement falls to default unchanged.
                    case Replacement { Deletion: RunContentToken deletionRun, Insertion: RunContentToken movedTokens }
                        when activeMoveStart != null:
                        yield return new MoveSubOperation(OperationType.MoveToDeletion, current.Author,
                            activeMoveStart.MoveName, deletionRun);
                        yield return new MoveSubOperation(OperationType.MoveToInsertion, current.Author,
                            activeMoveStart.MoveName, movedTokens);
                        continue;

                    default:
                        yield return current;
                        continue;
                }
            }
        }
    }
}
