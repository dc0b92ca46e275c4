using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.ComparisonData.Reporting;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.Exporters.ChangesReport
{
    /// <summary>
    /// <see cref="IChangesReportContentBuilder"/> implementation based on
    /// the viewer ChangeList already cached in the WebHost.
    /// </summary>
    public class ChangeListChangesReportContentBuilder : IChangesReportContentBuilder
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ChangeListChangesReportContentBuilder));

        private readonly IIdealDataService _idealDataService;

        public ChangeListChangesReportContentBuilder(IIdealDataService idealDataService)
        {
            _idealDataService = idealDataService;
        }

        /// <summary>
        /// Generates <paramref name="format"/> ("html", "csv", or "json") text for
        /// the comparison's changes-report ChangeList for the given
        /// <paramref name="audience"/>.
        /// </summary>
        /// <remarks>
        /// Normalizes the neutral operation/attribute data via
        /// <see cref="ChangesReportGenerator"/>. <paramref name="includeAllChanges"/>
        /// is logged for observability only and does not change the
        /// emitted content.
        /// </remarks>
        public async Task<string> GenerateContentAsync(
            ComparisonId comparisonId,
            string format,
            bool includeAllChanges,
            ChangesReportAudience audience,
            FilePath changeListPath = null,
            ComparisonDataFormat dataFormat = Lornetec.CompareTool.ComparisonDisplay.Services.ComparisonDataFormat.Docx)
        {
            // The cache lookup, the ideal-data file next to the ChangeList and the service
            // conversion all happen inside this call, which throws InvalidOperationException when
            // none of them yields data, so no report is built from empty input.
            string idealJson = await ChangeListIdealData.ReadAsync(
                _idealDataService,
                comparisonId,
                changeListPath,
                dataFormat,
                "changes report")
                .ConfigureAwait(false);

            // When includeAllChanges is false, only a warning is logged and the same content is
            // still generated; nothing here narrows the report.
            if (!includeAllChanges)
            {
                // Observability only; the unified pipeline does not filter.
                Log.Warn(
                    $"No viewer filter exists for comparison {comparisonId.Value}; " +
                    "nothing narrows the report.");
            }

            // A Legacy data format maps to the Classic view type and every other format maps to
            // Modern, so dataFormat must match the ChangeList that was read.
            var options = new ReportOptions
            {
                ViewType = ChangeListIdealData.ViewTypeFor(dataFormat)
            };
            return ChangesReportContent.Generate(format, idealJson, options, audience);
        }
    }
}
