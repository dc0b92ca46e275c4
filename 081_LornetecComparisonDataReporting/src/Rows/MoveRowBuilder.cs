/*
 * Expands a move operation into one report row per move part. Build fetches the move details from
 * the token graph and returns no rows when there are none. Each part gets segments from its own
 * sub-operations, a location from the first segment's page, and a "(Move n, Part k)" tag. That tag
 * uses the friendly-id map from CreateSequentialMoveIdMap, which callers build once over all moves
 * so that numbering matches across rows. When token ids are requested, the tag is left out of the
 * notes and the part's token ids are attached instead.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.ComparisonData.Reporting.Model;

namespace Lornetec.ComparisonData.Reporting.Rows
{
    /// <summary>
    /// Builder for move operation rows. One row per move part. Stateless beyond
    /// the borrowed builder dependencies.
    /// </summary>
    public sealed class MoveRowBuilder
    {
        private readonly TokenGraph _graph;
        private readonly SubOperationSegments _subOps;
        private readonly string _comparisonContext;
        private readonly bool _useDisplayLabels;

        public MoveRowBuilder(TokenGraph graph, SubOperationSegments subOps, string comparisonContext, bool useDisplayLabels)
        {
            _graph = graph;
            _subOps = subOps;
            _comparisonContext = comparisonContext;
            _useDisplayLabels = useDisplayLabels;
        }

        /// <summary>
        /// Builds a stable 1-based display index per move id. Sorted ordinally by move id so
        /// the same move keeps the same number regardless of dictionary order.
        /// </summary>
        public static Dictionary<string, int> CreateSequentialMoveIdMap(
            IReadOnlyDictionary<string, ReportMoveOperationDetails> moveDetailsById)
        {
            var order = moveDetailsById.Keys.ToList();
            // Ordinal order compares UTF-16 code units: keys "b", "a", "c" map to a=1, b=2, c=3,
            // and "B" sorts before "a".
            order.Sort(System.StringComparer.Ordinal);
            var result = new Dictionary<string, int>(order.Count);
            for (int i = 0; i < order.Count; i++)
            {
                result[order[i]] = i + 1;
            }
            return result;
        }

        public List<Row> Build(
            ReportOperation operation,
            int identifier,
            Dictionary<string, int> moveIdToFriendlyId,
            string? statusId,
            StatusTagDetails? statusDetails,
            string? notes,
            bool includeTokenIds)
        {
            var details = _graph.MoveDetails(operation);
            // With no move details the operation produces no rows at all.
            if (details == null) return new List<Row>();

            var rows = new List<Row>();
            // Every part row gets the same identifier; parts are told apart by the Part number in
            // the notes.
            var partCount = details.Parts.Count;
            for (int partIndex = 0; partIndex < partCount; partIndex++)
            {
                var part = details.Parts[partIndex];
                rows.Add(BuildRowFromMovePart(
                    operation, details, part, partIndex, partCount,
                    moveIdToFriendlyId, identifier,
                    statusId, statusDetails, notes, includeTokenIds));
            }
            return rows;
        }

        private Row BuildRowFromMovePart(
            ReportOperation operation,
            ReportMoveOperationDetails details,
            ReportMovePart part,
            int partIndex,
            int partCount,
            Dictionary<string, int> moveIdToFriendlyId,
            int identifier,
            string? statusId,
            StatusTagDetails? statusDetails,
            string? notes,
            bool includeTokenIds)
        {
            var tokens = part.SubOperations.Cast<IOperationLike>().ToList();
            var segments = _subOps.ForSubOperations(operation.Kind, tokens);
            // The page comes from the first segment only and is shown 1-based. With no segments,
            // or no page on the first one, the location is empty.
            var pageIndex = segments.Count > 0 ? segments[0].PageIndex : (int?)null;
            var location = pageIndex.HasValue
                ? (pageIndex.Value + 1).ToString(CultureInfo.InvariantCulture)
                : string.Empty;
            var hasMultipleSubOps = part.SubOperations.Count > 1;

            // An id missing from the map leaves the friendly id at 0, which shows as "(Move 0)".
            moveIdToFriendlyId.TryGetValue(details.Id, out var moveFriendlyId);
            // Friendly id 2 at part index 1 of 3 gives "(Move 2, Part 2)"; a single-part move
            // gives "(Move 2)".
            var moveChunk = "(Move " + moveFriendlyId.ToString(CultureInfo.InvariantCulture)
                            + (partCount > 1 ? ", Part " + (partIndex + 1).ToString(CultureInfo.InvariantCulture) : string.Empty)
                            + ")";

            // The content type is taken from the whole operation, so every part of a move shows
            // the same one; null falls back to "text".
            var partKind = _graph.GetPrimaryTokenKind(operation, _comparisonContext);

            List<string>? tokenIds = null;
            if (includeTokenIds)
            {
                tokenIds = BuildMoveTokenIds(part.SubOperations);
            }

            string? rowNotes;
            if (includeTokenIds)
            {
                // With token ids requested, notes pass through unchanged and the move tag is
                // dropped.
                rowNotes = notes;
            }
            else
            {
                // The move tag is never empty, so the delimiter depends only on the notes: "(Move
                // 2)- check" with notes, and "(Move 2) " with a trailing space without them.
                var delimiter = !string.IsNullOrEmpty(moveChunk) && !string.IsNullOrEmpty(notes) ? "- " : " ";
                rowNotes = moveChunk + delimiter + (notes ?? string.Empty);
            }

            // Two or more sub-operations in a part add " & Edit". Only "move-origin" reads
            // "(Cut)", for example "Move & Edit (Cut)"; every other kind reads "(Paste)".
            var operationType = "Move" +
                                (hasMultipleSubOps ? " & Edit" : string.Empty) +
                                " " +
                                (operation.Kind == "move-origin" ? "(Cut)" : "(Paste)");

            return new Row
            {
                Identifier = identifier.ToString(CultureInfo.InvariantCulture),
                Location = location,
                OperationType = operationType,
                OperationKind = operation.Kind,
                ContentType = ReportLabels.TokenKindLabel(partKind ?? "text", _useDisplayLabels),
                TextSegments = segments,
                StatusId = statusId,
                StatusDetails = statusDetails,
                Notes = rowNotes,
                TokenIds = tokenIds,
                MoveName = details.Id,
            };
        }

        /// <summary>
        /// A raw id string takes precedence; otherwise both the original and the modified ids may
        /// be added. Returns null rather than an empty list when nothing is collected.
        /// </summary>
        private static List<string>? BuildMoveTokenIds(IReadOnlyList<ReportSubOperation> subOps)
        {
            var tokenIds = new List<string>();
            foreach (var raw in subOps)
            {
                var tid = raw.TokenId;
                if (tid == null) continue;
                if (tid.RawString != null)
                {
                    tokenIds.Add(tid.RawString);
                    continue;
                }
                if (tid.Original != null) tokenIds.Add(tid.Original);
                if (tid.Modified != null) tokenIds.Add(tid.Modified);
            }
            return tokenIds.Count > 0 ? tokenIds : null;
        }
    }
}
