/*
 * Converts raw PPTX comparison data into the Ideal comparison model. Convert turns raw tokens and
 * operations into document tokens and inline operations, and records for each slide page the
 * position of an operation that points at that slide. It then adds the move details and region
 * tokens from MoveOperationBuilder. Each speaker note gets a slide token, a comment detail, a
 * comment-anchor token and a match operation, and the match is placed after that slide's
 * operations. Operation token ids with no loaded token get placeholder tokens, and the last step
 * gives every inline operation a content key built from its token values.
 */
using System;
using System.Collections.Generic;
using Lornetec.ComparisonData.Converters.Ideal;
using PptxMoveOperations;
using PptxOperationFactories;
using PptxTokens;

namespace Lornetec.ComparisonData.Converters.Pptx
{
    public static class PptxDataConverter
    {
        /// <summary>
        /// Filter for the sub-operations kept inside a note's comment details. The move kinds that
        /// OperationFactory produces ("move-origin", "move-destination") are not in the set, so
        /// note sub-operations of those kinds are dropped.
        /// </summary>
        private static readonly HashSet<string> InlineOpKinds = new HashSet<string>
        {
            "match", "insertion", "deletion", "replacement", "modification",
            "inline-sub-match"
        };

        /// <summary>
        /// Returns the original id first and then the modified id, so a match yields the same id
        /// twice. Move operations carry no TokenId, so they give an empty list and are skipped by
        /// every caller.
        /// </summary>
        private static List<string> GetOperationTokenIds(ComparisonOperation op)
        {
            var ids = new List<string>();
            if (op.TokenId == null)
            {
                return ids;
            }

            if (op.TokenId.Original != null)
            {
                ids.Add(op.TokenId.Original);
            }

            if (op.TokenId.Modified != null)
            {
                ids.Add(op.TokenId.Modified);
            }

            return ids;
        }

        /// <summary>
        /// Maps a slide page index to the position of the last operation whose first token id
        /// resolves to a slide token on that page. For example, if operations 0 and 3 both point at
        /// slide page 2, the map ends as {2: 3}. Only the first id of each operation is checked,
        /// with a linear search through the tokens. Operations whose token is missing, is not a
        /// slide, or has no page index leave the map unchanged.
        /// </summary>
        private static Dictionary<int, int> BuildSlideMap(
            List<ComparisonOperation> convertedOperations,
            List<DocumentToken> documentTokens)
        {
            var slideToOpIndex = new Dictionary<int, int>();

            for (int i = 0; i < convertedOperations.Count; i++)
            {
                var dataTokenIds = GetOperationTokenIds(convertedOperations[i]);
                if (dataTokenIds.Count == 0)
                {
                    continue;
                }

                var firstId = dataTokenIds[0];
                DocumentToken token = null;
                foreach (var dt in documentTokens)
                {
                    if (dt.Id == firstId)
                    {
                        token = dt;
                        break;
                    }
                }

                if (token != null && token.Kind == "slide")
                {
                    if (token.PageIndex != null)
                    {
                        slideToOpIndex[token.PageIndex.Value] = i;
                    }
                }
            }

            return slideToOpIndex;
        }

        /// <summary>
        /// The id includes the note index, so two notes on the same page give distinct slide
        /// tokens. The token is added after BuildSlideMap has run, so it never changes the map.
        /// </summary>
        private static DocumentToken CreateSlideToken(RawPptxNote note, int commentIdx)
        {
            return new DocumentToken
            {
                Id = $"slide-{note.PageIndex}-{commentIdx}",
                Kind = "slide",
                PageIndex = note.PageIndex,
                ChildTokenIds = new List<string>(),
                Regions = new List<Region>
                {
                    new Region
                    {
                        PageIndex = note.PageIndex,
                        Paths = new List<List<double[]>>(),
                        Rectangles = new List<Rectangle>()
                    }
                }
            };
        }

        /// <summary>
        /// Converts the note's raw operations with the same factory as top-level operations and
        /// keeps only the kinds in InlineOpKinds. The detail is tied to the slide token by id, and
        /// the anchor token refers back to it through CommentId.
        /// </summary>
        private static CommentDetails CreateCommentDetails(
            RawPptxNote note,
            int commentIdx,
            DocumentToken slideToken,
            OperationIdSession ids)
        {
            var subOps = new List<ComparisonOperation>();
            foreach (var rawOp in note.Operations)
            {
                var converted = OperationFactory.CreateOperation(rawOp, ids);
                if (converted != null && InlineOpKinds.Contains(converted.Kind))
                {
                    subOps.Add(converted);
                }
            }

            return new CommentDetails
            {
                Id = $"note-{commentIdx}",
                TokenId = slideToken.Id,
                SubOperations = subOps
            };
        }

        /// <summary>
        /// The anchor lists the slide token as its child. GetValueOrDefault falls back to page 0,
        /// but CreateSlideToken always sets PageIndex, so Convert never reaches that fallback.
        /// </summary>
        private static DocumentToken CreateAnchorToken(
            int commentIdx,
            CommentDetails commentDetail,
            DocumentToken slideToken)
        {
            return new DocumentToken
            {
                Id = $"comment-anchor-{commentIdx}",
                Kind = "comment-anchor",
                CommentId = commentDetail.Id,
                Regions = new List<Region>
                {
                    new Region
                    {
                        PageIndex = slideToken.PageIndex.GetValueOrDefault(),
                        Paths = new List<List<double[]>>(),
                        Rectangles = new List<Rectangle>()
                    }
                },
                ChildTokenIds = new List<string> { slideToken.Id }
            };
        }

        /// <summary>
        /// Uses the anchor id on both sides, so the note appears as an unchanged pair that leads to
        /// its anchor token.
        /// </summary>
        private static ComparisonOperation CreateMatchOperation(
            int commentIdx,
            DocumentToken anchorToken)
        {
            return new ComparisonOperation
            {
                Id = $"match-{commentIdx}",
                Kind = "match",
                TokenId = new OperationTokenId
                {
                    Original = anchorToken.Id,
                    Modified = anchorToken.Id
                }
            };
        }

        /// <summary>
        /// Places the note operation directly after the mapped operation for its page and keeps the
        /// map in step with the list. Example: with map {1: 2, 4: 5}, a note on page 1 is inserted
        /// at 3. Entry 4 is shifted to 6 because its operation moved down by one, and entry 1
        /// becomes 3. A second note on page 1 therefore lands at 4, after the first, which keeps
        /// the notes in order. A page with no mapped operation gets its note appended at the end,
        /// and that position is then recorded for the page.
        /// </summary>
        private static void InsertNoteOperation(
            List<ComparisonOperation> ops,
            ComparisonOperation noteOperation,
            int pageIndex,
            Dictionary<int, int> slideToOpIndex)
        {
            int insertPosition;
            if (slideToOpIndex.TryGetValue(pageIndex, out insertPosition))
            {
                ops.Insert(insertPosition + 1, noteOperation);
                // Loops over a copy of the keys so that values can be rewritten inside the loop
                // without enumerating the live key collection.
                foreach (var key in new List<int>(slideToOpIndex.Keys))
                {
                    if (slideToOpIndex[key] > insertPosition)
                    {
                        slideToOpIndex[key] = slideToOpIndex[key] + 1;
                    }
                }

                slideToOpIndex[pageIndex] = insertPosition + 1;
            }
            else
            {
                ops.Add(noteOperation);
                slideToOpIndex[pageIndex] = ops.Count - 1;
            }
        }

        /// <summary>
        /// Creates one empty-region text placeholder, with Value "[DATA MISSING]", for each
        /// operation token id that is not in loadedTokenIds. This ensures that every id an
        /// operation refers to resolves to some token.
        /// </summary>
        private static List<DocumentToken> BuildMissingDataTokens(
            List<ComparisonOperation> convertedOperations,
            HashSet<string> loadedTokenIds)
        {
            var missingTokens = new List<DocumentToken>();

            foreach (var op in convertedOperations)
            {
                var dataTokenIds = GetOperationTokenIds(op);
                foreach (var dataTokenId in dataTokenIds)
                {
                    if (!loadedTokenIds.Contains(dataTokenId))
                    {
                        missingTokens.Add(new DocumentToken
                        {
                            Id = dataTokenId,
                            Kind = "text",
                            Value = "[DATA MISSING]",
                            Regions = new List<Region>()
                        });
                    }
                }
            }

            return missingTokens;
        }

        /// <summary>
        /// A null input or missing token or operation lists give an empty result. The markup scheme
        /// is still copied when only the lists are missing.
        /// </summary>
        public static Ideal.ComparisonData Convert(RawPptxData rawData, OperationIdSession ids)
        {
            var comparisonData = new Ideal.ComparisonData();
            if (rawData == null)
            {
                return comparisonData;
            }

            if (rawData.InlineMarkupScheme != null)
            {
                comparisonData.InlineMarkupScheme = rawData.InlineMarkupScheme;
            }

            if (rawData.DocumentTokens == null || rawData.Operations == null)
            {
                return comparisonData;
            }

            // Convert tokens and operations
            var documentTokens = new List<DocumentToken>();
            foreach (var rawToken in rawData.DocumentTokens)
            {
                var token = DocumentTokenConverter.ConvertRawToken(rawToken);
                if (token != null)
                {
                    documentTokens.Add(token);
                }
            }

            var convertedOperations = new List<ComparisonOperation>();
            foreach (var rawOp in rawData.Operations)
            {
                var op = OperationFactory.CreateOperation(rawOp, ids);
                if (op != null)
                {
                    convertedOperations.Add(op);
                }
            }

            // Must run before notes are inserted, because the stored positions refer to the list
            // before insertion. InsertNoteOperation then adjusts them.
            var slideToOpIndex = BuildSlideMap(convertedOperations, documentTokens);

            comparisonData.ComparisonOperations.Inline = convertedOperations;

            // Convert move operations
            var moveConversion = MoveOperationBuilder.BuildMoveOperations(rawData.Operations, rawData.DocumentTokens, ids);
            comparisonData.MoveOperationDetails.Inline = moveConversion.GetMoveOperations();

            if (rawData.Notes != null)
            {
                for (int commentIdx = 0; commentIdx < rawData.Notes.Count; commentIdx++)
                {
                    var note = rawData.Notes[commentIdx];

                    var slideToken = CreateSlideToken(note, commentIdx);
                    documentTokens.Add(slideToken);

                    var commentDetail = CreateCommentDetails(note, commentIdx, slideToken, ids);
                    comparisonData.CommentDetails.Inline.Add(commentDetail);

                    var anchorToken = CreateAnchorToken(commentIdx, commentDetail, slideToken);
                    documentTokens.Add(anchorToken);

                    var noteOperation = CreateMatchOperation(commentIdx, anchorToken);
                    InsertNoteOperation(
                        comparisonData.ComparisonOperations.Inline,
                        noteOperation,
                        note.PageIndex,
                        slideToOpIndex);
                }
            }

            // Original Tokens + Notes related tokens + move operation tokens
            var allDocumentTokens = new List<DocumentToken>(documentTokens);
            allDocumentTokens.AddRange(moveConversion.GetDocumentTokens());

            comparisonData.DocumentTokens.Inline = allDocumentTokens;

            // Missing Tokens
            var loadedTokenIds = new HashSet<string>();
            foreach (var documentToken in comparisonData.DocumentTokens.Inline)
            {
                loadedTokenIds.Add(documentToken.Id);
            }

            // Only the top-level converted operations are checked, so note sub-operations and move
            // parts add no placeholders.
            var missingTokens = BuildMissingDataTokens(convertedOperations, loadedTokenIds);
            comparisonData.DocumentTokens.Inline.AddRange(missingTokens);

            // Runs last, so placeholder values and note tokens are already in place for the
            // lookup.
            BackfillContentKeys(comparisonData);
            return comparisonData;
        }

        /// <summary>
        /// A later token with the same id replaces an earlier one's value. Each operation whose two
        /// sides both resolve to null gets an Orphan key. Otherwise its kind and the normalized
        /// text from both sides build an exact-text key.
        /// </summary>
        private static void BackfillContentKeys(Ideal.ComparisonData data)
        {
            var tokenValueById = new Dictionary<string, string>();
            foreach (var token in data.DocumentTokens.Inline)
            {
                tokenValueById[token.Id] = token.Value;
            }

            foreach (var op in data.ComparisonOperations.Inline)
            {
                var origText = LookupTokenValue(op.TokenId?.Original, tokenValueById);
                var modText = LookupTokenValue(op.TokenId?.Modified, tokenValueById);

                op.ContentKey = (origText == null && modText == null)
                    ? ContentKeyBuilder.Orphan()
                    : ContentKeyBuilder.ExactTextKey(
                        op.Kind,
                        ContentKeyBuilder.NormalizeText(origText),
                        ContentKeyBuilder.NormalizeText(modText));
            }
        }

        /// <summary>
        /// Returns null for a null id or an unknown id. A known token whose Value is null also
        /// returns null, so these three cases look the same to the caller.
        /// </summary>
        private static string LookupTokenValue(string tokenId, Dictionary<string, string> tokenValueById)
        {
            string value;
            if (tokenId == null || !tokenValueById.TryGetValue(tokenId, out value))
            {
                return null;
            }

            return value;
        }
    }
}
