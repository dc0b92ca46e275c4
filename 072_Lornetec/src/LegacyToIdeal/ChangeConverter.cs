/*
 * Turns one legacy comparison change into the newer model: original-side tokens, modified-side
 * tokens and one comparison operation that points at those tokens by id. ConvertChange picks
 * ConvertMatch, ConvertReplacement, ConvertDeletion or ConvertInsertion by the legacy kind, copies
 * their tokens into a ChangeResult and then attaches the repeating-character category. Each
 * converter maps legacy regions through RegionConverter and draws every token and operation id
 * from the shared session, so the ids depend on the order in which changes are converted.
 * ConvertIgnoredRegion follows the same pattern for one region on a single named side.
 */
using System;
using System.Collections.Generic;
using RegionGeometry;
using Lornetec.ComparisonData.Converters.Ideal;
using Legacy = Lornetec.ComparisonData.Converters.Legacy;

namespace LegacyToIdeal
{
    internal static class ChangeConverter
    {
        /// <summary>
        /// Builds a text-less "region" token for an ignored area and an "ignored-region" operation
        /// carrying the legacy label; the token id is drawn before the operation id, so the first
        /// call on a fresh session yields "tok0" and "op0".
        /// </summary>
        public static IgnoredRegionResult ConvertIgnoredRegion(Legacy.LegacyIgnoredRegion region, string side, Legacy.LegacyConverterSession session)
        {
            var tokenId = session.Uuid("tok");
            var operation = new ComparisonOperation { Id = session.Uuid("op"), Kind = "ignored-region", Label = region.Label, TokenId = new OperationTokenId() };
            // Only the exact string "original" selects the original side; every other value,
            // including null, attaches the token to the modified side.
            if (side == "original") { operation.TokenId.Original = tokenId; } else { operation.TokenId.Modified = tokenId; }
            var result = new IgnoredRegionResult();
            result.SetToken(new DocumentToken { Id = tokenId, Kind = "region", Regions = new List<Region> { RegionConverter.ToIgnoredRegion(region) } });
            result.SetOperation(operation);
            return result;
        }

        /// <summary>
        /// An insertion exists only on the modified side, so the right-hand region and text are
        /// required, and the call throws before drawing any id when either is missing.
        /// </summary>
        public static SingleSideResult ConvertInsertion(Legacy.LegacyChange change, Legacy.LegacyConverterSession session)
        {
            if (change.RightRegion == null || change.RightText == null)
                throw new InvalidOperationException("convertInsertion: missing rightRegion/rightText");

            var region = RegionConverter.ToRegion(change.RightRegion);
            var tokenId = session.Uuid("tok");
            var marks = new List<Mark>();
            // The insertion mark is optional; when it is absent the operation still gets an empty
            // list rather than null.
            if (change.InsertionMark != null) marks.Add(change.InsertionMark);
            var result = new SingleSideResult();
            result.SetToken(new DocumentToken { Id = tokenId, Kind = "text", Regions = new List<Region> { region }, Value = change.RightText });
            // The insertion mark is recorded under the original-side marks even though the token
            // lives on the modified side; ConvertReplacement uses the same placement.
            result.SetOperation(new ComparisonOperation { Id = session.Uuid("op"), Kind = "insertion", TokenId = new OperationTokenId { Modified = tokenId }, Marks = new OperationMarks { Original = marks } });
            return result;
        }

        /// <summary>
        /// Mirror of ConvertInsertion using the left-hand region and text: the token goes to the
        /// original side and the deletion mark to the modified-side marks.
        /// </summary>
        public static SingleSideResult ConvertDeletion(Legacy.LegacyChange change, Legacy.LegacyConverterSession session)
        {
            if (change.LeftRegion == null || change.LeftText == null)
                throw new InvalidOperationException("convertDeletion: missing leftRegion/leftText");

            var region = RegionConverter.ToRegion(change.LeftRegion);
            var tokenId = session.Uuid("tok");
            var marks = new List<Mark>();
            if (change.DeletionMark != null) marks.Add(change.DeletionMark);
            var result = new SingleSideResult();
            result.SetToken(new DocumentToken { Id = tokenId, Kind = "text", Regions = new List<Region> { region }, Value = change.LeftText });
            result.SetOperation(new ComparisonOperation { Id = session.Uuid("op"), Kind = "deletion", TokenId = new OperationTokenId { Original = tokenId }, Marks = new OperationMarks { Modified = marks } });
            return result;
        }

        /// <summary>
        /// Needs both regions and both texts; the check runs first, so a missing piece throws
        /// without consuming ids from the session.
        /// </summary>
        public static PairedSideResult ConvertReplacement(Legacy.LegacyChange change, Legacy.LegacyConverterSession session)
        {
            if (change.LeftRegion == null || change.RightRegion == null || change.LeftText == null || change.RightText == null)
                throw new InvalidOperationException("convertReplacement: missing region/text");

            var originalRegion = RegionConverter.ToRegion(change.LeftRegion);
            var modifiedRegion = RegionConverter.ToRegion(change.RightRegion);
            // Ids are drawn original first, then modified, then the operation, so on a fresh
            // session this yields tok0, tok1 and op0; reordering these calls changes the ids
            // written out.
            var originalTokenId = session.Uuid("tok");
            var modifiedTokenId = session.Uuid("tok");
            var insertionMarks = new List<Mark>();
            if (change.InsertionMark != null) insertionMarks.Add(change.InsertionMark);
            var deletionMarks = new List<Mark>();
            if (change.DeletionMark != null) deletionMarks.Add(change.DeletionMark);
            var result = new PairedSideResult();
            result.SetOriginalToken(new DocumentToken { Id = originalTokenId, Kind = "text", Regions = new List<Region> { originalRegion }, Value = change.LeftText });
            result.SetModifiedToken(new DocumentToken { Id = modifiedTokenId, Kind = "text", Regions = new List<Region> { modifiedRegion }, Value = change.RightText });
            result.SetOperation(new ComparisonOperation { Id = session.Uuid("op"), Kind = "replacement", TokenId = new OperationTokenId { Original = originalTokenId, Modified = modifiedTokenId }, Marks = new OperationMarks { Original = insertionMarks, Modified = deletionMarks } });
            return result;
        }

        /// <summary>
        /// A match carries one shared Text for both sides, so the left and right text fields are
        /// not read, and the operation gets no marks.
        /// </summary>
        public static PairedSideResult ConvertMatch(Legacy.LegacyChange change, Legacy.LegacyConverterSession session)
        {
            if (change.LeftRegion == null || change.RightRegion == null || change.Text == null)
                throw new InvalidOperationException("convertMatch: missing region/text");

            var originalRegion = RegionConverter.ToRegion(change.LeftRegion);
            var modifiedRegion = RegionConverter.ToRegion(change.RightRegion);
            var originalTokenId = session.Uuid("tok");
            var modifiedTokenId = session.Uuid("tok");
            var result = new PairedSideResult();
            result.SetOriginalToken(new DocumentToken { Id = originalTokenId, Kind = "text", Regions = new List<Region> { originalRegion }, Value = change.Text });
            result.SetModifiedToken(new DocumentToken { Id = modifiedTokenId, Kind = "text", Regions = new List<Region> { modifiedRegion }, Value = change.Text });
            result.SetOperation(new ComparisonOperation { Id = session.Uuid("op"), Kind = "match", TokenId = new OperationTokenId { Original = originalTokenId, Modified = modifiedTokenId } });
            return result;
        }

        /// <summary>
        /// The legacy Kind must be one of the lowercase strings below; "ignore" and any unlisted
        /// kind leave both token lists empty and Operation null.
        /// </summary>
        public static ChangeResult ConvertChange(Legacy.LegacyChange change, Legacy.LegacyConverterSession session)
        {
            var result = new ChangeResult();
            switch (change.Kind)
            {
                case "match":
                {
                    var match = ConvertMatch(change, session);
                    result.GetOriginalTokens().Add(match.GetOriginalToken());
                    result.GetModifiedTokens().Add(match.GetModifiedToken());
                    result.Operation = match.GetOperation();
                    break;
                }

                case "replace":
                {
                    var replacement = ConvertReplacement(change, session);
                    result.GetOriginalTokens().Add(replacement.GetOriginalToken());
                    result.GetModifiedTokens().Add(replacement.GetModifiedToken());
                    result.Operation = replacement.GetOperation();
                    break;
                }
                
                case "delete":
                {
                    var deletion = ConvertDeletion(change, session);
                    result.GetOriginalTokens().Add(deletion.GetToken());
                    result.Operation = deletion.GetOperation();
                    break;
                }
                
                case "insert":
                {
                    var insertion = ConvertInsertion(change, session);
                    result.GetModifiedTokens().Add(insertion.GetToken());
                    result.Operation = insertion.GetOperation();
                    break;
                }

                case "ignore":
                {
                    break;
                }
            }

            // The category is copied only when an operation was produced, so ignored changes drop
            // it; a missing ViewerProperties yields null through the conditional access and is
            // skipped.
            var repeatingChars = change.ViewerProperties?.RepeatingChars;
            if (result.Operation != null && repeatingChars != null)
                result.Operation.RepeatingCharacterCategory = repeatingChars;

            return result;
        }

        /// <summary>
        /// Holder for one ignored region's token and operation; the constructor fills both with
        /// empty objects, so the getters return non-null values until a setter is given null.
        /// </summary>
        public sealed class IgnoredRegionResult
        {
            private DocumentToken m_token;
            private ComparisonOperation m_operation;
            public DocumentToken GetToken()
            {
                return m_token;
            }
            public void SetToken(DocumentToken token)
            {
                m_token = token;
            }
            public ComparisonOperation GetOperation()
            {
                return m_operation;
            }
            public void SetOperation(ComparisonOperation operation)
            {
                m_operation = operation;
            }
            public IgnoredRegionResult()
            {
                m_token = new DocumentToken();
                m_operation = new ComparisonOperation();
            }
        }

        public sealed class SingleSideResult
        {
            private DocumentToken m_token;
            private ComparisonOperation m_operation;
            public DocumentToken GetToken()
            {
                return m_token;
            }
            public void SetToken(DocumentToken token)
            {
                m_token = token;
            }
            public ComparisonOperation GetOperation()
            {
                return m_operation;
            }
            public void SetOperation(ComparisonOperation operation)
            {
                m_operation = operation;
            }
            public SingleSideResult()
            {
                m_token = new DocumentToken();
                m_operation = new ComparisonOperation();
            }
        }

        /// <summary>
        /// Holds the pair of tokens produced by a match or replacement together with their
        /// operation.
        /// </summary>
        public sealed class PairedSideResult
        {
            private DocumentToken m_originalToken;
            private DocumentToken m_modifiedToken;
            private ComparisonOperation m_operation;
            public DocumentToken GetOriginalToken()
            {
                return m_originalToken;
            }
            public void SetOriginalToken(DocumentToken token)
            {
                m_originalToken = token;
            }
            public DocumentToken GetModifiedToken()
            {
                return m_modifiedToken;
            }
            public void SetModifiedToken(DocumentToken token)
            {
                m_modifiedToken = token;
            }
            public ComparisonOperation GetOperation()
            {
                return m_operation;
            }
            public void SetOperation(ComparisonOperation operation)
            {
                m_operation = operation;
            }
            public PairedSideResult()
            {
                m_originalToken = new DocumentToken();
                m_modifiedToken = new DocumentToken();
                m_operation = new ComparisonOperation();
            }
        }

        /// <summary>
        /// Collects the per-side tokens for one change; the lists are created once in readonly
        /// fields, so callers add to them through the getters rather than replacing them.
        /// </summary>
        public sealed class ChangeResult
        {
            private ComparisonOperation m_operation;
            private readonly List<DocumentToken> m_originalTokens;
            private readonly List<DocumentToken> m_modifiedTokens;
            /// <summary>
            /// Stays null unless ConvertChange handles a listed kind other than "ignore".
            /// </summary>
            public ComparisonOperation Operation { get => m_operation; set => m_operation = value; }
            public List<DocumentToken> GetOriginalTokens()
            {
                return m_originalTokens;
            }
            public List<DocumentToken> GetModifiedTokens()
            {
                return m_modifiedTokens;
            }
            public ChangeResult()
            {
                m_originalTokens = new List<DocumentToken>();
                m_modifiedTokens = new List<DocumentToken>();
            }
        }
    }
}
