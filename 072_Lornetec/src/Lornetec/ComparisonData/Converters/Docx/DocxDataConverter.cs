/*
 * Turns a raw DOCX comparison payload into a ComparisonData. Raw tokens are split into mapped
 * document tokens and a set of IDs of ignored tokens. Raw operations are mapped one by one through
 * OperationFactory, and MoveBuilder pairs moveFrom/moveTo operations into move details, each with
 * two generated region tokens. Every token ID an operation refers to that is still absent then
 * gets a placeholder text token, comments are mapped, and each operation gets a content key built
 * from the values of the tokens it points at. Convert is the only public entry, and each later
 * step reads the token list the earlier steps filled, so their order matters.
 */
using System;
using System.Collections.Generic;

namespace Lornetec.ComparisonData.Converters.Docx
{
    using Lornetec.ComparisonData.Converters.Ideal;
    using CommentMapping;
    using JsonExtensions;
    using Moves;
    using Operations;
    using TokenConversion;

    public static class DocxDataConverter
    {
        /// <summary>
        /// Every Convert call starts from a fresh instance, including the early returns for null
        /// input.
        /// </summary>
        private static ComparisonData CreateIdealComparisonData()
        {
            return new ComparisonData();
        }

        /// <summary>
        /// Splits raw tokens in one pass. A token that RawTokenConverter reports as ignored is not
        /// mapped; only its ID, taken as plain text from its JSON form, goes into the second set.
        /// Any other token is mapped and kept unless mapping returns null. A null list yields two
        /// empty collections.
        /// </summary>
        private static (List<DocumentToken> regular, HashSet<string> moveReferenced) ClassifyTokens(List<RawToken> rawTokens)
        {
            var documentTokens = new List<DocumentToken>();
            var moveReferencedTokenIds = new HashSet<string>();

            foreach (var token in rawTokens ?? new List<RawToken>())
            {
                if (RawTokenConverter.IsIgnoredToken(token))
                {
                    moveReferencedTokenIds.Add(JsonElementExtensions.ToPlainText(token.Token.Id));
                    continue;
                }

                var mapped = RawTokenConverter.ToDocumentToken(token);
                if (mapped != null)
                {
                    documentTokens.Add(mapped);
                }
            }

            return (documentTokens, moveReferencedTokenIds);
        }

        /// <summary>
        /// Returns non-empty token IDs for validation, or null when the operation indicates that
        /// its tokens may be out of scope.
        /// </summary>
        private static List<string> TryResolveTokenIdsForAdditionalContent(
            ComparisonOperation op,
            List<MoveOperationDetails> moveOperationDetails,
            HashSet<string> moveReferencedTokenIds)
        {
            // A move operation must have its MoveId in the given set and a matching move details
            // entry, or the whole operation is skipped with null. Operations with a null MoveId
            // always get a list back, possibly empty.
            var tokenIds = new List<string>();
            if (op.MoveId != null)
            {
                if (!moveReferencedTokenIds.Contains(op.MoveId))
                {
                    return null;
                }

                MoveOperationDetails moveDetails = null;
                foreach (var candidate in moveOperationDetails)
                {
                    if (candidate.Id == op.MoveId)
                    {
                        moveDetails = candidate;
                        break;
                    }
                }
                if (moveDetails == null)
                {
                    return null;
                }

                // Only the first part is read; MoveBuilder creates exactly one part per move. Its
                // generated original and modified token IDs come first, followed by the token IDs
                // of the moveTo sub-operations.
                var part = moveDetails.Parts[0];
                tokenIds.Add(part.TokenId.Original);
                tokenIds.Add(part.TokenId.Modified);
                foreach (var sub in part.SubOperations)
                {
                    if (sub.TokenId != null)
                    {
                        AppendOperationTokenIdsTo(sub.TokenId, tokenIds);
                    }
                }
            }

            // This also runs for move operations, though those built by
            // OperationFactory.MapMoveOperation carry no TokenId.
            if (op.TokenId != null)
            {
                AppendOperationTokenIdsTo(op.TokenId, tokenIds);
            }

            // Drops null and empty IDs so no placeholder is made for them. For example, a deletion
            // contributes only its Original ID, since its Modified side is null.
            var sanitized = new List<string>();
            foreach (var id in tokenIds)
            {
                if (!string.IsNullOrEmpty(id))
                {
                    sanitized.Add(id);
                }
            }
            return sanitized;
        }

        /// <summary>
        /// Builds a placeholder text token, valued "[DATA MISSING]" with no regions, for each
        /// resolved ID found in neither set. The sets are not updated as placeholders are added, so
        /// an ID referenced by two operations yields two placeholders with the same ID.
        /// </summary>
        private static List<DocumentToken> CreateCurrentlyMissingTokens(
            List<ComparisonOperation> comparisonOperations,
            List<MoveOperationDetails> moveOperationDetails,
            HashSet<string> moveReferencedTokenIds,
            HashSet<string> existingDocumentTokenIds,
            HashSet<string> additionalContentTokenIds)
        {
            var missingTokens = new List<DocumentToken>();
            foreach (var op in comparisonOperations)
            {
                var tokenIds = TryResolveTokenIdsForAdditionalContent(op, moveOperationDetails, moveReferencedTokenIds);
                if (tokenIds != null)
                {
                    foreach (var tokenId in tokenIds)
                    {
                        if (!existingDocumentTokenIds.Contains(tokenId) && !additionalContentTokenIds.Contains(tokenId))
                        {
                            missingTokens.Add(new DocumentToken {
                                Id = tokenId,
                                Kind = "text",
                                Value = "[DATA MISSING]",
                                Regions = new List<Region>()
                            });
                        }
                    }
                }
            }
            return missingTokens;
        }

        /// <summary>
        /// A null rawData returns an empty ComparisonData. A missing token or operation list
        /// returns one with at most the inline markup scheme set. The one OperationIdSession is
        /// passed to operation mapping, move building and comment mapping.
        /// </summary>
        public static ComparisonData Convert(RawDocxData rawData, OperationIdSession ids)
        {
            var result = CreateIdealComparisonData();

            if (rawData == null)
            {
                return result;
            }
            if (rawData.InlineMarkupScheme.HasValue)
            {
                result.InlineMarkupScheme = rawData.InlineMarkupScheme;
            }
            if (rawData.DocumentTokens == null || rawData.Operations == null)
            {
                return result;
            }

            var (documentTokens, moveReferencedTokenIds) = ClassifyTokens(rawData.DocumentTokens);
            result.DocumentTokens.Inline = documentTokens;

            var comparisonOperations = new List<ComparisonOperation>();
            foreach (var op in rawData.Operations)
            {
                // Operations whose type OperationFactory doesn't handle come back null and are
                // left out.
                var mapped = OperationFactory.CreateOperation(op, ids);
                if (mapped != null)
                {
                    comparisonOperations.Add(mapped);
                }
            }
            result.ComparisonOperations.Inline = comparisonOperations;

            // Moves are built from the raw operations, not the mapped ones, and their generated
            // region tokens are appended after the classified tokens.
            var moveOpData = MoveBuilder.CollectMoves(rawData.Operations, ids);
            result.DocumentTokens.Inline.AddRange(moveOpData.GetTokens());
            // This is the MoveResult's own list, so the details read again below are the same
            // object.
            result.MoveOperationDetails.Inline = moveOpData.GetMoveDetails();

            // These move IDs are passed as the set an operation's MoveId is checked against. The
            // ignored-token IDs from ClassifyTokens are passed as the second exclusion set for
            // placeholders.
            var moveDetailsIds = new HashSet<string>();
            foreach (var details in moveOpData.GetMoveDetails())
            {
                moveDetailsIds.Add(details.Id);
            }

            // Built after the move tokens are appended, so generated move token IDs count as
            // existing and get no placeholder.
            var resultTokenIds = new HashSet<string>();
            foreach (var doc in result.DocumentTokens.Inline)
            {
                resultTokenIds.Add(doc.Id);
            }

            var missing = CreateCurrentlyMissingTokens(
                comparisonOperations,
                moveOpData.GetMoveDetails(),
                moveDetailsIds,
                resultTokenIds,
                moveReferencedTokenIds);
            result.DocumentTokens.Inline.AddRange(missing);

            result.CommentDetails.Inline = CommentMapper.ConvertComments(rawData.Comments, ids);

            // Runs last because the keys look up token values, placeholder values included.
            PopulateOperationContentKeys(result);

            return result;
        }

        /// <summary>
        /// Indexes token values by ID; when two tokens share an ID, the later token's value wins.
        /// </summary>
        private static void PopulateOperationContentKeys(ComparisonData result)
        {
            var tokenValueById = new Dictionary<string, string>();
            foreach (var token in result.DocumentTokens.Inline)
            {
                tokenValueById[token.Id] = token.Value;
            }

            foreach (var op in result.ComparisonOperations.Inline)
            {
                op.ContentKey = ComputeContentKey(op, tokenValueById);
            }
        }

        /// <summary>
        /// Example: a deletion whose Original token has value "Hello" gets ExactTextKey("deletion",
        /// NormalizeText("Hello"), NormalizeText(null)). Move-origin and move-destination
        /// operations have no TokenId, so both values are null and they get the orphan key. The
        /// same happens when neither ID resolves.
        /// </summary>
        private static string ComputeContentKey(ComparisonOperation op, Dictionary<string, string> tokenValueById)
        {
            var originalValue = ResolveTokenValue(op.TokenId?.Original, tokenValueById);
            var modifiedValue = ResolveTokenValue(op.TokenId?.Modified, tokenValueById);

            if (originalValue == null && modifiedValue == null)
            {
                return ContentKeyBuilder.Orphan();
            }

            return ContentKeyBuilder.ExactTextKey(
                op.Kind,
                ContentKeyBuilder.NormalizeText(originalValue),
                ContentKeyBuilder.NormalizeText(modifiedValue));
        }

        /// <summary>
        /// Returns null when the ID is null, not indexed, or indexed to a null value; callers can't
        /// tell these cases apart.
        /// </summary>
        private static string ResolveTokenValue(string tokenId, Dictionary<string, string> tokenValueById)
        {
            if (tokenId == null)
            {
                return null;
            }
            return tokenValueById.TryGetValue(tokenId, out var value) ? value : null;
        }

        /// <summary>
        /// Adds each non-null side, Original before Modified. Empty strings pass here and are
        /// removed later by the caller's filter.
        /// </summary>
        private static void AppendOperationTokenIdsTo(OperationTokenId tokenId, List<string> additionalContentTokenIds)
        {
            if (tokenId == null)
            {
                return;
            }
            if (tokenId.Original != null)
            {
                additionalContentTokenIds.Add(tokenId.Original);
            }
            if (tokenId.Modified != null)
            {
                additionalContentTokenIds.Add(tokenId.Modified);
            }
        }
    }
}
