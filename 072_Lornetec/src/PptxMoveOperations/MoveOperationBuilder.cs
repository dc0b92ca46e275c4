/*
 * Pairs raw moveFrom and moveTo operations by move name into move details for the comparison
 * model. BuildMoveOperations groups the move operations in the order their names first appear. It
 * keeps only groups of exactly two that contain one origin and one destination. For each side it
 * builds a region token from the regions of the first sub-operation's token. It converts the
 * moveTo sub-operations into inline sub-operations, then records a single-part move detail and the
 * two region tokens in a MoveOperationResult.
 */
using System;
using System.Collections.Generic;
using Lornetec.ComparisonData.Converters.Ideal;
using Lornetec.ComparisonData.Converters.Pptx;
using PptxOperationFactories;
using RegionConversion;

namespace PptxMoveOperations
{
    internal static class MoveOperationBuilder
    {
        /// <summary>
        /// The getters return the live lists, so BuildMoveOperations fills the result by adding to
        /// them.
        /// </summary>
        public sealed class MoveOperationResult
        {
            private readonly List<MoveOperationDetails> _operationDetails;
            private readonly List<DocumentToken> _missingTokens;

            public MoveOperationResult()
            {
                _operationDetails = new List<MoveOperationDetails>();
                _missingTokens = new List<DocumentToken>();
            }

            public List<MoveOperationDetails> GetMoveOperations()
            {
                return _operationDetails;
            }

            public List<DocumentToken> GetDocumentTokens()
            {
                return _missingTokens;
            }
        }

        private static bool IsMovePair(RawPptxOperation op)
        {
            return op.Type == "moveFrom" || op.Type == "moveTo";
        }

        /// <summary>
        /// Keyed by the raw token's TokenId. A later duplicate id replaces an earlier entry, and a
        /// null list gives an empty index.
        /// </summary>
        private static Dictionary<string, RawPptxToken> BuildRawTokenIndex(List<RawPptxToken> documentTokens)
        {
            var index = new Dictionary<string, RawPptxToken>();
            if (documentTokens == null)
            {
                return index;
            }

            foreach (var raw in documentTokens)
            {
                index[raw.Token.TokenId] = raw;
            }

            return index;
        }

        /// <summary>
        /// An unknown id or a token with null Regions gives an empty list instead of null.
        /// </summary>
        private static List<Region> LookupRegions(string tokenId, Dictionary<string, RawPptxToken> index)
        {
            RawPptxToken raw;
            if (!index.TryGetValue(tokenId, out raw) || raw.Regions == null)
            {
                return new List<Region>();
            }

            return RegionMapper.ConvertRegions(raw.Regions);
        }

        /// <summary>
        /// The id follows the pattern "generated-&lt;moveName&gt;-&lt;side&gt;", for example
        /// "generated-m1-original". Only the first sub-operation's token supplies regions, and no
        /// sub-operations means no regions.
        /// </summary>
        private static DocumentToken BuildSideDocumentToken(
            string moveName,
            string side,
            Dictionary<string, RawPptxToken> rawTokenById,
            RawPptxOperation raw)
        {
            var subOps = raw.SubOperations;
            var firstTokenId = (subOps != null && subOps.Count > 0) ? subOps[0].TokenId : null;
            return new DocumentToken
            {
                Kind = "region",
                Id = "generated-" + moveName + "-" + side,
                Regions = firstTokenId != null
                    ? LookupRegions(firstTokenId, rawTokenById)
                    : new List<Region>()
            };
        }

        public static MoveOperationResult BuildMoveOperations(List<RawPptxOperation> operations, List<RawPptxToken> documentTokens, OperationIdSession ids)
        {
            var conversion = new MoveOperationResult();

            var rawTokenById = BuildRawTokenIndex(documentTokens);

            var moveNameOrder = new List<string>();
            var byMoveName = new Dictionary<string, List<RawPptxOperation>>();
            foreach (var op in operations)
            {
                if (!IsMovePair(op))
                {
                    continue;
                }

                // Every move without a name shares the key "undefined", so several unnamed moves
                // fall into one group.
                var mapKey = op.MoveName ?? "undefined";
                List<RawPptxOperation> group;
                if (!byMoveName.TryGetValue(mapKey, out group))
                {
                    group = new List<RawPptxOperation>();
                    byMoveName[mapKey] = group;
                    moveNameOrder.Add(mapKey);
                }

                group.Add(op);
            }

            foreach (var moveName in moveNameOrder)
            {
                var ops = byMoveName[moveName];
                // A group of one or three or more is skipped whole. Two moveFrom entries pass this
                // check but leave destinationDT null, so they are skipped further down.
                if (ops.Count != 2)
                {
                    continue;
                }

                DocumentToken originDT = null;
                DocumentToken destinationDT = null;
                var destSubOps = new List<ComparisonOperation>();

                foreach (var raw in ops)
                {
                    if (raw.Type == "moveFrom")
                    {
                        originDT = BuildSideDocumentToken(moveName, "original", rawTokenById, raw);
                        continue;
                    }

                    if (raw.Type == "moveTo")
                    {
                        destinationDT = BuildSideDocumentToken(moveName, "modified", rawTokenById, raw);

                        // Reset at each moveTo, so only the sub-operations of the last moveTo in
                        // the group are kept.
                        destSubOps = new List<ComparisonOperation>();
                        var rawSubOps = raw.SubOperations ?? new List<RawPptxOperation>();
                        foreach (var subOp in rawSubOps)
                        {
                            var converted = OperationFactory.CreateInlineSubOperation(subOp, ids);
                            if (converted != null)
                            {
                                destSubOps.Add(converted);
                            }
                        }
                    }
                }

                if (originDT == null || destinationDT == null)
                {
                    continue;
                }

                // The move name serves as both the detail id and the part id. The part links the
                // two generated region tokens, and its sub-operations come from the destination
                // side.
                conversion.GetMoveOperations().Add(new MoveOperationDetails
                {
                    Id = moveName,
                    Parts = new List<MovePart>
                    {
                        new MovePart
                        {
                            Id = moveName,
                            TokenId = new OperationTokenId
                            {
                                Original = originDT.Id,
                                Modified = destinationDT.Id
                            },
                            Marks = new OperationMarks(),
                            SubOperations = destSubOps
                        }
                    }
                });
                conversion.GetDocumentTokens().Add(originDT);
                conversion.GetDocumentTokens().Add(destinationDT);
            }

            return conversion;
        }
    }
}
