/*
 * Maps raw PPTX operation records to ComparisonOperation values by their Type string, and takes
 * ids from OperationIdSession. CreateOperation covers top-level types and CreateInlineSubOperation
 * covers the sub-operations of a moveTo. An unknown type returns null, and callers drop it.
 * Insertions and deletions set only the side that exists and give the other side an empty mark
 * list; replacements give both sides one.
 */
using System;
using Lornetec.ComparisonData.Converters.Ideal;
using Lornetec.ComparisonData.Converters.Pptx;

namespace PptxOperationFactories
{
    internal static class OperationFactory
    {
        /// <summary>
        /// Reached only through CreateOperation for match, deletion and insertion. The null default
        /// covers any other type passed in directly.
        /// </summary>
        private static ComparisonOperation FromTokenOp(RawPptxOperation op, OperationIdSession ids)
        {
            switch (op.Type)
            {
                // Both sides use the same token id because the token is unchanged.
                case "match":
                    return new ComparisonOperation
                    {
                        Id = ids.ForToken("match", op.TokenId),
                        Kind = "match",
                        TokenId = new OperationTokenId
                        {
                            Original = op.TokenId,
                            Modified = op.TokenId
                        }
                    };
                case "deletion":
                    return new ComparisonOperation
                    {
                        Id = ids.ForToken("deletion", op.TokenId),
                        Kind = "deletion",
                        TokenId = new OperationTokenId { Original = op.TokenId },
                        Marks = new OperationMarks { Modified = new System.Collections.Generic.List<Mark>() }
                    };
                case "insertion":
                    return new ComparisonOperation
                    {
                        Id = ids.ForToken("insertion", op.TokenId),
                        Kind = "insertion",
                        TokenId = new OperationTokenId { Modified = op.TokenId },
                        Marks = new OperationMarks { Original = new System.Collections.Generic.List<Mark>() }
                    };
                default:
                    return null;
            }
        }

        /// <summary>
        /// The original side is the deleted token and the modified side is the inserted token. The
        /// id is derived from both token ids.
        /// </summary>
        private static ComparisonOperation FromReplacement(RawPptxOperation op, OperationIdSession ids)
        {
            return new ComparisonOperation
            {
                Id = ids.ForReplacement("replacement", op.DeletionTokenId, op.InsertionTokenId),
                Kind = "replacement",
                TokenId = new OperationTokenId
                {
                    Original = op.DeletionTokenId,
                    Modified = op.InsertionTokenId
                },
                Marks = new OperationMarks
                {
                    Original = new System.Collections.Generic.List<Mark>(),
                    Modified = new System.Collections.Generic.List<Mark>()
                }
            };
        }

        /// <summary>
        /// Any type other than moveFrom becomes a destination, which is correct only because
        /// CreateOperation sends just moveFrom and moveTo here. These operations carry a MoveId and
        /// no TokenId, so token-based steps downstream find no ids on them.
        /// </summary>
        private static ComparisonOperation FromMoveOp(RawPptxOperation op, OperationIdSession ids)
        {
            var kind = op.Type == "moveFrom" ? "move-origin" : "move-destination";
            return new ComparisonOperation
            {
                Id = ids.ForMove(kind, op.MoveName),
                Kind = kind,
                MoveId = op.MoveName
            };
        }

        public static ComparisonOperation CreateOperation(RawPptxOperation op, OperationIdSession ids)
        {
            switch (op.Type)
            {
                case "match":
                case "deletion":
                case "insertion":
                    return FromTokenOp(op, ids);
                case "replacement":
                    return FromReplacement(op, ids);
                case "moveFrom":
                case "moveTo":
                    return FromMoveOp(op, ids);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Handles the sub-operation types found inside a moveTo. A nested moveTo becomes an
        /// inline-sub-match on the modified side only. The moveToDeletion and moveToInsertion types
        /// map to the same deletion and insertion shapes that FromTokenOp builds.
        /// </summary>
        public static ComparisonOperation CreateInlineSubOperation(RawPptxOperation op, OperationIdSession ids)
        {
            switch (op.Type)
            {
                case "moveTo":
                    return new ComparisonOperation
                    {
                        Id = ids.ForToken("inline-sub-match", op.TokenId),
                        Kind = "inline-sub-match",
                        TokenId = new OperationTokenId { Modified = op.TokenId }
                    };
                case "moveToDeletion":
                    return new ComparisonOperation
                    {
                        Id = ids.ForToken("deletion", op.TokenId),
                        Kind = "deletion",
                        TokenId = new OperationTokenId { Original = op.TokenId },
                        Marks = new OperationMarks { Modified = new System.Collections.Generic.List<Mark>() }
                    };
                case "moveToInsertion":
                    return new ComparisonOperation
                    {
                        Id = ids.ForToken("insertion", op.TokenId),
                        Kind = "insertion",
                        TokenId = new OperationTokenId { Modified = op.TokenId },
                        Marks = new OperationMarks { Original = new System.Collections.Generic.List<Mark>() }
                    };
                default:
                    return null;
            }
        }
    }
}
