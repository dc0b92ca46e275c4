/*
 * Builds the move-specific parts of the ideal comparison data from move halves collected earlier.
 * MoveHalves pairs the deleting and inserting change of one move part, DocumentTokenSet holds the
 * token lists shared with the caller, and AddMoveOperation turns one full move id into a MovePart
 * filed under its compact id. Conversion failures here propagate to the caller.
 */
using System.Collections.Generic;
using RegionGeometry;
using Lornetec.ComparisonData.Converters.Ideal;
using Lornetec.ComparisonData.Converters.Legacy;

namespace MoveConversion
{
    static class MoveSupport
    {
        /// <summary>
        /// Left holds the delete (origin) change and right the insert (destination); either stays
        /// null when only one half was seen.
        /// </summary>
        public sealed class MoveHalves
        {
            LegacyChange left;
            public LegacyChange GetLeft()
            {
                return left;
            }
            public void SetLeft(LegacyChange change)
            {
                left = change;
            }
            LegacyChange right;
            public LegacyChange GetRight()
            {
                return right;
            }
            public void SetRight(LegacyChange change)
            {
                right = change;
            }
        }

        /// <summary>
        /// The getters return the live lists, so callers append to them directly.
        /// </summary>
        public sealed class DocumentTokenSet
        {
            public List<DocumentToken> GetOriginalTokens()
            {
                return originalTokens;
            }

            readonly List<DocumentToken> originalTokens;
            public List<DocumentToken> GetModifiedTokens()
            {
                return modifiedTokens;
            }

            readonly List<DocumentToken> modifiedTokens;
            public List<DocumentToken> GetInlineTokens()
            {
                return inlineTokens;
            }

            readonly List<DocumentToken> inlineTokens;
            public DocumentTokenSet()
            {
                originalTokens = new List<DocumentToken>();
                modifiedTokens = new List<DocumentToken>();
                inlineTokens = new List<DocumentToken>();
            }
        }

        /// <summary>
        /// Recorded edits win; with none and both halves present, one synthetic match change spans
        /// the deletion's left region and the insertion's right region, using the insertion's right
        /// text. With only one half there are no sub-changes.
        /// </summary>
        static List<LegacyChange> GetEditsOrMatch(List<LegacyChange> edits, MoveHalves halves)
        {
            if (edits.Count > 0) return edits;
            if (halves?.GetLeft() is null || halves?.GetRight() is null) return new List<LegacyChange>();
            return new List<LegacyChange>
            {
                new LegacyChange
                {
                    Kind = "match",
                    LeftRegion = halves.GetLeft().LeftRegion,
                    RightRegion = halves.GetRight().RightRegion,
                    Text = halves.GetRight().RightText
                }
            };
        }

        /// <summary>
        /// A change whose conversion yields no operation is skipped along with its tokens;
        /// exceptions are not caught here.
        /// </summary>
        static List<ComparisonOperation> ConvertEdits(List<LegacyChange> edits, DocumentTokenSet tokens, LegacyConverterSession session)
        {
            var operations = new List<ComparisonOperation>();
            foreach (var item in edits)
            {
                var converted = LegacyToIdeal.ChangeConverter.ConvertChange(item, session);
                if (converted.Operation is null) continue;
                tokens.GetOriginalTokens().AddRange(converted.GetOriginalTokens());
                tokens.GetModifiedTokens().AddRange(converted.GetModifiedTokens());
                operations.Add(converted.Operation);
            }
            return operations;
        }

        /// <summary>
        /// The full move id splits into a compact id, which selects the legacy move and the details
        /// entry, and a part id, which selects that move's edits. Deletion and insertion tokens are
        /// appended before any sub-edit tokens.
        /// </summary>
        public static void AddMoveOperation(string moveId, Dictionary<string, MoveHalves> halvesByMove, Dictionary<string, LegacyMove> movesById, DocumentTokenSet tokens, Dictionary<string, MoveOperationDetails> detailsById, List<string> detailsOrder, LegacyConverterSession session)
        {
            var compactMoveId = RegionConverter.GetFirstPart(moveId);
            var partId = RegionConverter.GetSecondPart(moveId);
            movesById.TryGetValue(compactMoveId, out var move);
            halvesByMove.TryGetValue(moveId, out var halves);
            var edits = new List<LegacyChange>();
            // A missing move, a null Edits map or no entry for the part all leave edits empty,
            // sending GetEditsOrMatch to its fallback.
            if (move?.Edits != null && move.Edits.TryGetValue(partId, out var found))
                edits = found;
            var subChanges = GetEditsOrMatch(edits, halves);
            var deletion = halves?.GetLeft() is null
                ? null
                : LegacyToIdeal.ChangeConverter.ConvertDeletion(halves.GetLeft(), session);
            var insertion = halves?.GetRight() is null
                ? null
                : LegacyToIdeal.ChangeConverter.ConvertInsertion(halves.GetRight(), session);
            if (deletion != null)
                tokens.GetOriginalTokens().Add(deletion.GetToken());
            if (insertion != null)
                tokens.GetModifiedTokens().Add(insertion.GetToken());
            var subOperations = ConvertEdits(subChanges, tokens, session);
            // Token ids point at the deletion token on the original side and the insertion token
            // on the modified side, each null if that half is missing.
            var part = new MovePart
            {
                Id = partId,
                TokenId = new OperationTokenId
                {
                    Original = deletion?.GetToken().Id,
                    Modified = insertion?.GetToken().Id,
                },
                Marks = new OperationMarks
                {
                    Original = insertion?.GetOperation().Marks?.Original,
                    Modified = deletion?.GetOperation().Marks?.Modified,
                },
                SubOperations = subOperations
            };
            // The first part for a compact id creates its details entry and records its position
            // in detailsOrder; later parts with that compact id are appended in call order.
            if (!detailsById.TryGetValue(compactMoveId, out var details))
            {
                details = new MoveOperationDetails { Id = compactMoveId, Parts = new List<MovePart>() };
                detailsById[compactMoveId] = details;
                detailsOrder.Add(compactMoveId);
            }
            details.Parts.Add(part);
        }
    }
}
