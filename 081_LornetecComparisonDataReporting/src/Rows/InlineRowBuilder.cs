/*
 * Builds the segments, the location and the optional token ids for one non-move operation in
 * inline view. Tokens come flattened from the graph. Tokens with an address become spreadsheet
 * segments without location detail, and other tokens with a value become plain segments. A result
 * of exactly two segments for a replacement or modification is rewritten as a "changed to" phrase.
 * The list is then passed through TextSegmentLimitHelper with a limit of 500, and the location is
 * derived from the first token alone.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.ComparisonData.Reporting.Model;

namespace Lornetec.ComparisonData.Reporting.Rows
{
    /// <summary>
    /// Inline (single-viewer) Change-Summary row builder. Constructed once per
    /// report run; visitors hold a reference and ask for an operation's
    /// segments without re-threading state.
    /// </summary>
    public sealed class InlineRowBuilder
    {
        private readonly TokenGraph _graph;
        private readonly SubOperationSegments _subOps;
        private readonly OperationTheme _theme;

        public InlineRowBuilder(TokenGraph graph, SubOperationSegments subOps, OperationTheme theme)
        {
            _graph = graph;
            _subOps = subOps;
            _theme = theme;
        }

        public (List<TextSegment> Segments, string Location, List<string>? TokenIds) Build(
            ReportOperation operation,
            bool includeTokenIds)
        {
            var tokens = _graph.GetNestedOperationTokensFlattened(operation, "inline");
            List<string>? tokenIds = null;
            if (includeTokenIds)
            {
                // Ids are collected for every flattened token in order, including tokens that
                // later produce no segment.
                tokenIds = new List<string>(tokens.Count);
                foreach (var t in tokens) tokenIds.Add(t.Id);
            }

            var segments = new List<TextSegment>();
            foreach (var token in tokens)
            {
                if (token.HasAddress)
                {
                    // Location is always false here, so spreadsheet tokens never get the spacer
                    // and address lines in inline rows.
                    segments.AddRange(ElasticSegments.Build(token, operation, _subOps, false, BuildTextSegment("")));
                    continue;
                }
                // Tokens with neither an address nor a value contribute nothing.
                if (token.HasValue)
                {
                    segments.Add(BuildTextSegment(token.Value!));
                }
            }

            // Only the exact two-segment case is rewritten: "old" and "new" under a replacement
            // become "`old`", " changed to ", "`new`".
            if (segments.Count == 2)
            {
                segments = ApplyTransitionBackticks(segments, operation.Kind);
            }

            // The limit is applied to the final list, after any backtick rewrite.
            segments = TextSegmentLimitHelper.ApplyLimit(segments, 500);

            var location = ComputeLocation(tokens.Count > 0 ? tokens[0] : null);

            return (segments, location, tokenIds);
        }

        // ---------------------------------------------------------------
        // Helpers
        // ---------------------------------------------------------------

        private static TextSegment BuildTextSegment(string text) => new()
        {
            Text = text,
            Color = "#000000",
            BackgroundColor = "transparent",
            Underline = "none",
            Strikethrough = "none"
        };

        private static List<TextSegment> ApplyTransitionBackticks(List<TextSegment> segments, string operationKind)
        {
            // Other operation kinds and odd segment counts are returned unchanged.
            if ((operationKind != "replacement" && operationKind != "modification") || segments.Count % 2 != 0)
            {
                return segments;
            }

            var result = new List<TextSegment>();
            for (int i = 0; i < segments.Count; i += 2)
            {
                if (i > 0) result.Add(BuildTextSegment("; "));
                // Only the Text is carried over; the original segments' colours are replaced by
                // the default style.
                result.Add(BuildTextSegment("`" + segments[i].Text + "`"));
                result.Add(BuildTextSegment(" changed to "));
                result.Add(BuildTextSegment("`" + segments[i + 1].Text + "`"));
            }
            return result;
        }

        private static string ComputeLocation(ReportToken? firstToken)
        {
            if (firstToken == null) return string.Empty;

            if (firstToken.HasAddress)
            {
                return ElasticAddress.LocationSummary(firstToken.Address!.Value);
            }

            if (firstToken.HasRegions)
            {
                // The page index is 0-based and is shown 1-based. With no regions or a null index
                // the result is "1", and an index of 3 gives "4".
                var pageIndex = firstToken.Regions.Count > 0 ? firstToken.Regions[0].PageIndex : null;
                return ((pageIndex ?? 0) + 1).ToString(CultureInfo.InvariantCulture);
            }

            return string.Empty;
        }
    }
}
