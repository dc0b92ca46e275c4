using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lornetec.ComparisonData.Reporting.Html;
using Lornetec.ComparisonData.Reporting.Model;
using Lornetec.ComparisonData.Reporting.Rows;

namespace Lornetec.ComparisonData.Reporting
{
    /// <summary>
    /// Turns comparison JSON into a table of changes: a flat list of change
    /// rows and an HTML, CSV, or JSON rendering of them.
    /// </summary>
    public static class ChangesReportGenerator
    {
        /// <summary>
        /// Null properties are omitted, so rows with operation ids cleared carry no such keys at
        /// all.
        /// </summary>
        private static readonly JsonSerializerOptions s_jsonOptions = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            // Values are already plain text by the time they reach this
            // serializer; escaping /, +, {, etc. into \uXXXX would make the
            // JSON report unreadable.
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>Renders comparison JSON as the HTML change table.</summary>
        public static string GenerateHtml(string idealDataJson, ReportOptions options)
        {
            return ReportTable.Html(GenerateRows(idealDataJson, options), options);
        }

        /// <summary>Renders comparison JSON as the CSV change table.</summary>
        public static string GenerateCsv(string idealDataJson, ReportOptions options)
        {
            return ReportTable.Csv(GenerateRows(idealDataJson, options), options);
        }

        /// <summary>
        /// Renders comparison JSON as the JSON change table. Token ids are
        /// always included here; rows keep their <see cref="Row.OperationId"/>
        /// and <see cref="Row.OperationKind"/> only when the options ask for
        /// operation ids.
        /// </summary>
        public static string GenerateJson(string idealDataJson, ReportOptions options)
        {
            // Works on a copy, so the caller's options stay as they were.
            var jsonOptions = WithTokenIds(options);
            // The parse runs on the copy with token ids forced on; the caller's own options are
            // only read for IncludeOperationIds.
            var rows = GenerateRows(idealDataJson, jsonOptions);
            if (!options.IncludeOperationIds)
            {
                foreach (var row in rows)
                {
                    // Ids are cleared after building rather than left out of building, since row
                    // building itself runs with the full options copy.
                    row.OperationId = null;
                    row.OperationKind = null;
                }
            }

            return JsonSerializer.Serialize(rows, s_jsonOptions);
        }

        /// <summary>
        /// The flat list of change rows the report formats are rendered from,
        /// for callers that want the rows themselves.
        /// </summary>
        public static List<Row> GenerateRows(string idealDataJson, ReportOptions options)
        {
            var data = ReportComparisonData.Parse(idealDataJson);
            // Each Generate call parses the JSON afresh; nothing is cached between formats.
            return ReportTableRows.Build(data, options);
        }

        private static ReportOptions WithTokenIds(ReportOptions options)
        {
            var result = options.Clone();
            result.IncludeTokenIds = true;
            return result;
        }

        /// <summary>
        /// The combined departures and comments catalogue as JSON, not the
        /// change-only shape <see cref="GenerateJson"/> produces.
        /// </summary>
        public static string GenerateCombinedDeparturesCommentsJson(string idealDataJson, ReportOptions options)
        {
            var data = ReportComparisonData.Parse(idealDataJson);
            // Any view other than side-by-side is treated as inline.
            var viewType = options.ViewType == ReportViewType.SideBySide ? "sideBySide" : "inline";
            var graph = new TokenGraph(data, viewType);
            return JsonSerializer.Serialize(CombinedDeparturesCommentCatalogue.Build(data, graph, viewType).All(), s_jsonOptions);
        }
    }
}
