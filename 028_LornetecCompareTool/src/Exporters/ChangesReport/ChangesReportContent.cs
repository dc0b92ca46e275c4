using Lornetec.ComparisonData.Reporting;

namespace Lornetec.CompareTool.Exporters.ChangesReport
{
    /// <summary>
    /// Presentation layer over the shared ChangesReport pipeline, reading
    /// <see cref="ChangesReportGenerator"/>'s neutral ChangeList.
    /// </summary>
    internal static class ChangesReportContent
    {
        /// <summary>
        /// Generates <paramref name="format"/> ("html", "csv", or "json") text for the
        /// given ideal-format changes JSON.
        /// Unknown formats default to HTML.
        /// </summary>
        public static string Generate(string format, string idealJson, ReportOptions options, ChangesReportAudience audience)
        {
            bool forDisplay = audience == ChangesReportAudience.Display;

            // Audience preset (see ChangesReportAudience): display readers get
            // unchanged operations excluded, display labels and operation IDs.
            var effectiveOptions = options.Clone();
            // These two flags are assigned, so the audience always overrides whatever the caller's
            // options set.
            effectiveOptions.ExcludeUnchangedOperations = forDisplay;
            effectiveOptions.UseDisplayLabels = forDisplay;
            // The |= only ever adds operation IDs for display. A caller that already asked for IDs
            // keeps them for other audiences.
            effectiveOptions.IncludeOperationIds |= forDisplay;

            // A null format is treated as html, and any unrecognized value also falls to the HTML
            // branch. Matching is case-insensitive, so "CSV" produces CSV.
            switch ((format ?? "html").ToLowerInvariant())
            {
                case "csv":
                    return ChangesReportGenerator.GenerateCsv(idealJson, effectiveOptions);
                case "json":
                    return ChangesReportGenerator.GenerateJson(idealJson, effectiveOptions);
                default:
                    return ChangesReportGenerator.GenerateHtml(idealJson, effectiveOptions);
            }
        }
    }
}
