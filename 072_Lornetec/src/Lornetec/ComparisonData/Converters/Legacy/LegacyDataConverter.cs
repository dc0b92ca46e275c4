/*
 * Converts a legacy comparison record into ideal comparison data. Convert runs three passes over
 * one shared token set and operation list: ignored regions, then each change (move halves go into
 * a ConversionState instead of being converted), then move details built from that state once all
 * changes are seen. Each side-by-side operation then gets a content key from the first region of
 * its token. A change or move whose conversion throws is dropped rather than ending the whole
 * conversion.
 */
using MoveConversion;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using RegionGeometry;
using Lornetec.ComparisonData.Converters.Ideal;

namespace Lornetec.ComparisonData.Converters.Legacy
{
    public static class LegacyDataConverter
    {
        /// <summary>
        /// Left-side ignored regions become original tokens and right-side ones modified tokens,
        /// and each adds one operation. A missing IgnoredRegions object or side counts as empty.
        /// </summary>
        static void AddIgnoredRegions(RawLegacyData data, MoveSupport.DocumentTokenSet tokens, List<ComparisonOperation> operations, LegacyConverterSession session)
        {
            foreach (var left in data.IgnoredRegions?.Left ?? new List<LegacyIgnoredRegion>())
            {
                var region = LegacyToIdeal.ChangeConverter.ConvertIgnoredRegion(left, "original", session);
                tokens.GetOriginalTokens().Add(region.GetToken());
                operations.Add(region.GetOperation());
            }

            foreach (var right in data.IgnoredRegions?.Right ?? new List<LegacyIgnoredRegion>())
            {
                var region = LegacyToIdeal.ChangeConverter.ConvertIgnoredRegion(right, "modified", session);
                tokens.GetModifiedTokens().Add(region.GetToken());
                operations.Add(region.GetOperation());
            }
        }

        /// <summary>
        /// Returns false for anything that is not a move half, so the caller converts it as an
        /// ordinary change: a null, empty or "0" MoveId, or a kind other than delete or insert. The
        /// change is stored under its full MoveId, whose first sighting fixes its place in the move
        /// order. At most one move-origin and one move-destination operation are emitted per
        /// compact id.
        /// </summary>
        static bool TryAddMoveHalf(LegacyChange change, ConversionState state, List<ComparisonOperation> operations, LegacyConverterSession session)
        {
            if (string.IsNullOrEmpty(change.MoveId) || change.MoveId == "0") return false;
            if (change.Kind != "delete" && change.Kind != "insert") return false;
            var half = change.Kind == "delete" ? "origin" : "destination";
            var rawMoveId = change.MoveId;
            var compactMoveId = RegionConverter.GetFirstPart(rawMoveId);
            if (!state.GetHalvesByMove().TryGetValue(rawMoveId, out var halves))
            {
                halves = new MoveSupport.MoveHalves();
                state.GetHalvesByMove()[rawMoveId] = halves;
                state.GetMoveOrder().Add(rawMoveId);
            }
            // A second change with the same full MoveId and side replaces the earlier one.
            if (half == "origin") halves.SetLeft(change);
            else halves.SetRight(change);
            // A missing entry yields (false, false), so the first half seen on each side is
            // emitted. Example: two deletes whose full ids share a compact id emit one move-origin
            // operation, and the second returns true with nothing added.
            state.EmittedSides.TryGetValue(compactMoveId, out var running);
            if ((half == "origin" ? running.Item1 : running.Item2))
                return true; // already emitted
            if (half == "origin") running.Item1 = true;
            else running.Item2 = true;
            // The tuple is a value copy, so it must be written back for the flag to persist.
            state.EmittedSides[compactMoveId] = running;
            // These operations carry no TokenId, so AssignContentKeys later gives them the orphan
            // key.
            operations.Add(new ComparisonOperation
            {
                Id = session.Uuid("op"),
                Kind = "move-" + half,
                MoveId = compactMoveId
            });
            return true;
        }

        static void AddChange(LegacyChange change, MoveSupport.DocumentTokenSet tokens, List<ComparisonOperation> operations, LegacyConverterSession session)
        {
            var styled = change.StylesInfo?.StyleChanges != null && change.StylesInfo.StyleChanges.Count > 0;
            LegacyToIdeal.ChangeConverter.ChangeResult converted;
            // If the base conversion throws, the whole change is dropped, style output included.
            try { converted = LegacyToIdeal.ChangeConverter.ConvertChange(change, session); } catch { return; }
            if (converted.Operation != null)
            {
                operations.Add(converted.Operation);
                tokens.GetOriginalTokens().AddRange(converted.GetOriginalTokens());
                tokens.GetModifiedTokens().AddRange(converted.GetModifiedTokens());
            }
            // The style pass runs even when the base conversion gave no operation; its output is
            // appended after the base output, and a failure there keeps the base result.
            if (!styled) return;
            try
            {
                var result = ComparisonConversion.LegacyToIdealConverter.Convert(change, converted.GetOriginalTokens(), converted.GetModifiedTokens(), session);
                tokens.GetOriginalTokens().AddRange(result.GetLeftTokens());
                tokens.GetModifiedTokens().AddRange(result.GetRightTokens());
                operations.AddRange(result.GetOperations());
            }
            catch
            {
            }
        }

        static ConversionState AddChanges(RawLegacyData data, MoveSupport.DocumentTokenSet tokens, List<ComparisonOperation> operations, LegacyConverterSession session)
        {
            var state = new ConversionState();
            foreach (var item in data.Changes)
            {
                if (!TryAddMoveHalf(item, state, operations, session))
                    AddChange(item, tokens, operations, session);
            }
            return state;
        }

        /// <summary>
        /// Shared by AddChanges and BuildMoveDetails: halves and move order are keyed by full
        /// MoveId, emitted-side flags by compact id.
        /// </summary>
        sealed class ConversionState
        {
            readonly Dictionary<string, MoveSupport.MoveHalves> halvesByMove;
            readonly Dictionary<string, (bool origin, bool destination)> emittedSides;
            readonly List<string> moveOrder;
            public Dictionary<string, MoveSupport.MoveHalves> GetHalvesByMove()
            {
                return halvesByMove;
            }

            public Dictionary<string, (bool origin, bool destination)> EmittedSides
            {
                get
                {
                    return emittedSides;
                }
            }
            public List<string> GetMoveOrder()
            {
                return moveOrder;
            }
            public ConversionState()
            {
                halvesByMove = new Dictionary<string, MoveSupport.MoveHalves>();
                emittedSides = new Dictionary<string, (bool, bool)>();
                moveOrder = new List<string>();
            }
        }

        /// <summary>
        /// Orders full move ids by the number parsed from their second part, ascending, with
        /// unnumbered ids placed last and ties kept in first-seen order. Example: ids seen with
        /// sequences 3, none, 1 come out as 1, 3, none.
        /// </summary>
        static List<MoveOperationDetails> BuildMoveDetails(ConversionState state, List<LegacyMove> rawMoves, MoveSupport.DocumentTokenSet tokens, LegacyConverterSession session)
        {
            var lookup = new MoveDetailsLookup();
            var moveOrder = state
                .GetMoveOrder()
                .Select((key, index) => (key, index, sequence: GetMoveSequence(key)))
                .OrderBy(x => x.sequence is null)
                .ThenBy(x => x.sequence ?? 0)
                .ThenBy(x => x.index)
                .Select(x => x.key)
                .ToList();
            var movesById = new Dictionary<string, LegacyMove>();
            // A null move list counts as empty; entries without a MoveId are skipped, and a
            // repeated MoveId keeps the last entry.
            foreach (var move in rawMoves ?? new List<LegacyMove>())
                if (move.MoveId != null) movesById[move.MoveId] = move;
            lookup.moveDetailsById = new Dictionary<string, MoveOperationDetails>();
            var detailsOrder = new List<string>();
            foreach (var moveId in moveOrder)
            {
                // A move part whose conversion throws is skipped, but any tokens it had already
                // appended stay in the token set.
                try
                {
                    MoveSupport.AddMoveOperation(
                        moveId,
                        state.GetHalvesByMove(),
                        movesById,
                        tokens,
                        lookup.moveDetailsById,
                        detailsOrder,
                        session);
                }
                catch
                {
                }
            }
            // Each id enters detailsOrder together with its dictionary entry, so every lookup
            // succeeds; there is one details entry per compact id, in order of its first
            // successful part.
            return detailsOrder.Select(lookup.GetMoveDetails).ToList();
        }

        private sealed class MoveDetailsLookup
        {
            public Dictionary<string, MoveOperationDetails> moveDetailsById;
            public MoveOperationDetails GetMoveDetails(string id)
            {
                return moveDetailsById[id];
            }
        }

        static int? GetMoveSequence(string moveId)
        {
            return ParseLeadingInt(RegionConverter.GetSecondPart(moveId));
        }

        /// <summary>
        /// Skips leading whitespace, reads an optional sign and the digits after it, ignores the
        /// rest, and clamps to the int range. Examples: " -12ab" gives -12, "abc" or "+" gives
        /// null, and "99999999999" gives int.MaxValue; parsing through double keeps a long digit
        /// run from overflowing before the clamp.
        /// </summary>
        static int? ParseLeadingInt(string text)
        {
            var input = text.TrimStart(Array.Empty<char>());
            var i = 0;
            if (i < input.Length && (input[i] == '+' || input[i] == '-')) i++;
            var start = i;
            while (i < input.Length && char.IsDigit(input[i])) i++;
            if (i == start) return null;
            var raw = (input.Length > 0 && input[0] == '-' ? -1 : 1)
                * double.Parse(input.Substring(start, i - start), System.Globalization.CultureInfo.InvariantCulture);
            if (raw >= int.MinValue && raw <= int.MaxValue) return (int)raw;
            return raw < 0 ? int.MinValue : int.MaxValue;
        }

        public static Ideal.ComparisonData Convert(RawLegacyData input, LegacyConverterSession session)
        {
            var result = new Ideal.ComparisonData { };
            if (input is null) return result;
            var tokens = new MoveSupport.DocumentTokenSet();
            var operations = new List<ComparisonOperation>();
            AddIgnoredRegions(input, tokens, operations, session);
            var state = AddChanges(input, tokens, operations, session);
            var moves = BuildMoveDetails(state, input.Moves, tokens, session);

            result.DocumentTokens.Original = tokens.GetOriginalTokens();
            result.DocumentTokens.Modified = tokens.GetModifiedTokens();
            result.DocumentTokens.Inline = tokens.GetInlineTokens();
            result.ComparisonOperations.SideBySide = operations;
            result.MoveOperationDetails.SideBySide = moves;
            // Runs last so that all tokens, move tokens included, are indexed before keys are
            // derived.
            AssignContentKeys(result);
            return result;
        }

        private struct TokenIndex
        {
            public Dictionary<string, DocumentToken> TokensById;
        }

        /// <summary>
        /// On a duplicate token id the later list wins: inline over modified over original.
        /// </summary>
        static void AssignContentKeys(Ideal.ComparisonData data)
        {
            var index = default(TokenIndex);
            index.TokensById = new Dictionary<string, DocumentToken>();
            IndexTokens(data.DocumentTokens.Original, ref index);
            IndexTokens(data.DocumentTokens.Modified, ref index);
            IndexTokens(data.DocumentTokens.Inline, ref index);
            foreach (var operation in data.ComparisonOperations.SideBySide)
            {
                operation.ContentKey = GetContentKey(operation, index.TokensById);
            }
        }

        static string GetContentKey(ComparisonOperation operation, Dictionary<string, DocumentToken> tokenById)
        {
            // The modified token is used only when the original id is absent, unknown or has no
            // regions. A region that has no rectangles gives the orphan key without falling back.
            Region region = GetFirstRegion(operation.TokenId?.Original, tokenById) ?? GetFirstRegion(operation.TokenId?.Modified, tokenById);
            if (region is null || region.Rectangles.Count == 0) return ContentKeyBuilder.Orphan();
            return ContentKeyBuilder.ExactRegionKey(operation.Kind, region.PageIndex, region.Rectangles[0]);
        }

        static Region GetFirstRegion(string tokenId, Dictionary<string, DocumentToken> tokenById)
        {
            if (tokenId is null || !tokenById.TryGetValue(tokenId, out var token) || token.Regions is null || token.Regions.Count <= 0) return null;
            return token.Regions[0];
        }
        static void IndexTokens(List<DocumentToken> tokens, ref TokenIndex index)
        {
            foreach (var value in tokens)
                index.TokensById[value.Id] = value;
        }
    }
}
