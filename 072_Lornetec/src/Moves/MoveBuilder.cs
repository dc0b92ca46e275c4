/*
 * Pairs moveFrom and moveTo raw operations into move details. CollectMoves groups move operations
 * by MoveName in first-seen order and keeps only groups of exactly two. It asks
 * TryBuildMovePairParts for one moveFrom and one moveTo, and for each pair records a single-part
 * MoveOperationDetails and two generated region tokens, both collected in a MoveResult.
 * Sub-operations of the moveTo are mapped through OperationFactory.CreateMoveSubOperation and
 * attached to the part.
 */
using System;
using System.Collections.Generic;
using Lornetec.ComparisonData.Converters.Docx;
using Lornetec.ComparisonData.Converters.Ideal;
using Operations;
using RegionConversion;

namespace Moves
{
    internal static class MoveBuilder
    {
        /// <summary>
        /// Collects the output. The getters hand out the internal lists themselves, which is how
        /// CollectMoves fills them and how Convert receives them.
        /// </summary>
        public sealed class MoveResult
        {
            private readonly List<MoveOperationDetails> moveDetails;
            private readonly List<DocumentToken> tokens;

            public List<MoveOperationDetails> GetMoveDetails()
            {
                return moveDetails;
            }

            public List<DocumentToken> GetTokens()
            {
                return tokens;
            }
#nullable disable
            public MoveResult()
            {
                moveDetails = new List<MoveOperationDetails>();
                tokens = new List<DocumentToken>();
            }
#nullable restore
        }

        /// <summary>
        /// Holder for one built pair; TryBuildMovePairParts replaces all of the constructor's empty
        /// defaults before it returns a pair.
        /// </summary>
        private sealed class MovePair
        {
#nullable disable
            private DocumentToken originalToken;
            private DocumentToken modifiedToken;
            private List<ComparisonOperation> subOperations;
#nullable restore

            public DocumentToken GetOriginalToken()
            {
                return originalToken;
            }

            public void SetOriginalToken(DocumentToken token)
            {
                originalToken = token;
            }

            public DocumentToken GetModifiedToken()
            {
                return modifiedToken;
            }

            public void SetModifiedToken(DocumentToken token)
            {
                modifiedToken = token;
            }

            public List<ComparisonOperation> GetSubOperations()
            {
                return subOperations;
            }

            public void SetSubOperations(List<ComparisonOperation> operations)
            {
                subOperations = operations;
            }

            public MovePair()
            {
                originalToken = new DocumentToken();
                modifiedToken = new DocumentToken();
                subOperations = new List<ComparisonOperation>();
            }
        }

        /// <summary>
        /// Returns null unless the group holds a moveFrom and a moveTo; if one type occurs twice,
        /// the later operation replaces the earlier token. Example: move name "m1" gives token IDs
        /// "generated-m1-original" and "generated-m1-modified", so moves with different names get
        /// different IDs.
        /// </summary>
        private static MovePair TryBuildMovePairParts(
            string moveName,
            List<RawOperation> moveOperations,
            OperationIdSession ids)
        {
            DocumentToken sourceToken = null;
            DocumentToken destinationToken = null;
            var subOperations = new List<ComparisonOperation>();

            foreach (var op in moveOperations)
            {
                if (op.Type == "moveFrom")
                {
                    sourceToken = new DocumentToken
                    {
                        Kind = "region",
                        Id = $"generated-{moveName}-original",
                        Regions = RegionMapper.ConvertRegions(op.Regions)
                    };
                }
                else if (op.Type == "moveTo")
                {
                    destinationToken = new DocumentToken
                    {
                        Kind = "region",
                        Id = $"generated-{moveName}-modified",
                        Regions = RegionMapper.ConvertRegions(op.Regions)
                    };

                    // Sub-operations come only from the moveTo; unsupported types map to null and
                    // are dropped.
                    subOperations = new List<ComparisonOperation>();
                    foreach (var sub in op.SubOperations ?? new List<RawOperation>())
                    {
                        var mappedOp = OperationFactory.CreateMoveSubOperation(sub, ids);
                        if (mappedOp != null)
                        {
                            subOperations.Add(mappedOp);
                        }
                    }
                }
            }

            if (sourceToken == null || destinationToken == null)
            {
                return null;
            }

            var pair = new MovePair();
            pair.SetOriginalToken(sourceToken);
            pair.SetModifiedToken(destinationToken);
            pair.SetSubOperations(subOperations);
            return pair;
        }

        /// <summary>
        /// Non-move operations are ignored. Operations with no MoveName are all grouped under
        /// "undefined", so several unnamed moves form one group, which is skipped unless it holds
        /// exactly two.
        /// </summary>
        public static MoveResult CollectMoves(
            List<RawOperationPartPair> operationPartPairs,
            OperationIdSession ids)
        {
            var result = new MoveResult();
            var moveIds = new List<string>();
            var moveOperationsMap = new Dictionary<string, List<RawOperation>>();

            foreach (var pair in operationPartPairs)
            {
                var op = pair.Operation;
                if (OperationFactory.IsMoveType(op.Type))
                {
                    var moveName = op.MoveName ?? "undefined";
                    if (!moveOperationsMap.TryGetValue(moveName, out var list))
                    {
                        list = new List<RawOperation>();
                        moveOperationsMap[moveName] = list;
                        moveIds.Add(moveName);
                    }
                    list.Add(op);
                }
            }

            foreach (var moveId in moveIds)
            {
                var moveOperations = moveOperationsMap[moveId];
                // A group of one, such as an unpaired moveFrom or moveTo, or a group of three or
                // more, yields nothing.
                if (moveOperations.Count != 2)
                {
                    continue;
                }

                var built = TryBuildMovePairParts(moveId, moveOperations, ids);
                if (built == null)
                {
                    continue;
                }

                // Both the details and the part use the move name as ID, and Convert matches an
                // operation's MoveId against it.
                result.GetMoveDetails().Add(new MoveOperationDetails
                {
                    Id = moveId,
                    Parts = new List<MovePart>
                    {
                        new MovePart
                        {
                            Id = moveId,
                            TokenId = new OperationTokenId
                            {
                                Original = built.GetOriginalToken().Id,
                                Modified = built.GetModifiedToken().Id
                            },
                            Marks = new OperationMarks(),
                            SubOperations = built.GetSubOperations()
                        }
                    }
                });

                // Tokens are added in pairs, original then modified, in the same order as the
                // details.
                result.GetTokens().Add(built.GetOriginalToken());
                result.GetTokens().Add(built.GetModifiedToken());
            }

            return result;
        }
    }
}
