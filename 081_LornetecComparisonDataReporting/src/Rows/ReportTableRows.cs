/*
 * Turns comparison data and options into the flat list of report rows. It picks the view, builds
 * one TokenGraph and the shared builders over it, indexes status tags by id, and numbers moves
 * with friendly ids. It then filters the operations, where an explicit list of visible ids takes
 * precedence over excluding unchanged operations. Each remaining operation goes to the move
 * builder, which may give several rows, or to the common builder. Status, status details and notes
 * are looked up by operation id.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.ComparisonData.Reporting.Model;

namespace Lornetec.ComparisonData.Reporting.Rows
{
    /// <summary>
    /// Single source of truth for report rows.
    /// </summary>
    public static class ReportTableRows
    {
        public static List<Row> Build(ReportComparisonData data, ReportOptions options)
        {
            // Any view type other than SideBySide is treated as inline.
            var viewType = options.ViewType == ReportViewType.SideBySide ? "sideBySide" : "inline";
            var graph = new TokenGraph(data, viewType);
            var theme = OperationTheme.Default;
            var subOps = new SubOperationSegments(graph, theme, viewType);
            var inlineBuilder = new InlineRowBuilder(graph, subOps, theme);
            var sbsBuilder = new SbsRowBuilder(graph, theme);
            var moveBuilder = new MoveRowBuilder(graph, subOps, viewType, options.UseDisplayLabels);

            var statusById = new Dictionary<string, OperationTag>();
            // If tag ids repeat, the last tag with that id wins.
            foreach (var tag in options.OperationStatusTags) statusById[tag.Id] = tag;
            // Stable move → friendly id mapping so the same move keeps the same number.
            var moveIdToFriendlyId = MoveRowBuilder.CreateSequentialMoveIdMap(graph.MoveDetailsById);

            var operations = viewType == "inline" ? data.ComparisonOperations.Inline : data.ComparisonOperations.SideBySide;
            // When visible ids are given, ExcludeUnchangedOperations is ignored.
            if (options.VisibleOperationIds != null)
            {
                var visibleOperationIds = options.VisibleOperationIds;
                operations = operations.Where(operation => visibleOperationIds.Contains(operation.Id)).ToList();
            }
            else if (options.ExcludeUnchangedOperations)
            {
                operations = operations.Where(operation => IsChangeSummaryOperation(operation, graph, viewType)).ToList();
            }

            var includeTokenIds = options.IncludeTokenIds;
            var rows = new List<Row>();
            // Identifiers follow the position in the filtered list, so the same operation can get
            // a different number under different filters.
            for (int i = 0; i < operations.Count; i++)
            {
                var operation = operations[i];

                string? statusId = null;
                if (options.OperationStatusMap.TryGetValue(operation.Id, out var sid)) statusId = sid;

                StatusTagDetails? statusDetails = null;
                // Details are only built when the status id matches a known tag; a tag without a
                // label shows its id.
                if (statusId != null && statusById.TryGetValue(statusId, out var tag))
                    statusDetails = new StatusTagDetails(tag.Label ?? tag.Id, tag.Color);

                string? notes = null;
                if (options.OperationNotesMap.TryGetValue(operation.Id, out var notesValue)) notes = notesValue;

                if (TokenGraph.IsMove(operation))
                {
                    rows.AddRange(moveBuilder.Build(operation, i + 1, moveIdToFriendlyId, statusId, statusDetails, notes, includeTokenIds));
                    continue;
                }

                rows.Add(BuildCommonRow(operation, i, viewType, graph, inlineBuilder, sbsBuilder, statusId, statusDetails, notes, includeTokenIds, options.UseDisplayLabels));
            }
            return rows;
        }

        private static bool IsChangeSummaryOperation(ReportOperation operation, TokenGraph graph, string viewType)
        {
            // Ignored regions are always dropped and all non-match kinds are kept. Matches and
            // inline sub-matches are kept only when their primary token is a comment anchor.
            if (operation.Kind == "ignored-region") return false;
            if (operation.Kind != "match" && operation.Kind != "inline-sub-match") return true;
            return graph.GetPrimaryTokenKind(operation, viewType) == "comment-anchor";
        }

        /// <summary>
        /// Common row builder used by everything except move operations.
        /// </summary>
        private static Row BuildCommonRow(
            ReportOperation operation,
            int index,
            string viewType,
            TokenGraph graph,
            InlineRowBuilder inline,
            SbsRowBuilder sbs,
            string? statusId,
            StatusTagDetails? statusDetails,
            string? notes,
            bool includeTokenIds,
            bool useDisplayLabels)
        {
            List<TextSegment> segments;
            string location;
            List<string>? tokenIds;
            if (viewType == "inline")
            {
                var (segs, loc, tids) = inline.Build(operation, includeTokenIds);
                segments = segs; location = loc; tokenIds = tids;
            }
            else
            {
                var (segs, loc, tids) = sbs.Build(operation, includeTokenIds);
                segments = segs; location = loc; tokenIds = tids;
            }

            var kind = graph.GetPrimaryTokenKind(operation, viewType);
            // Operations with no primary token kind show "-" as the content type.
            var contentType = kind != null ? ReportLabels.TokenKindLabel(kind, useDisplayLabels) : "-";
            var isCommentMatchOperation = operation.Kind == "match" && kind == "comment-anchor";
            // With display labels on, a matched comment anchor shows its content-type label as the
            // operation type instead of the match label.
            var operationType = useDisplayLabels && isCommentMatchOperation
                ? contentType
                : ReportLabels.OperationKindLabel(operation.Kind, useDisplayLabels);

            // Common rows set OperationId and leave MoveName null, whereas move rows set MoveName
            // and leave OperationId unset.
            return new Row
            {
                Identifier = (index + 1).ToString(System.Globalization.CultureInfo.InvariantCulture),
                OperationId = operation.Id,
                Location = location,
                OperationType = operationType,
                OperationKind = operation.Kind,
                ContentType = contentType,
                TextSegments = segments,
                StatusId = statusId,
                StatusDetails = statusDetails,
                Notes = notes,
                TokenIds = tokenIds,
                MoveName = null,
            };
        }
    }
}
