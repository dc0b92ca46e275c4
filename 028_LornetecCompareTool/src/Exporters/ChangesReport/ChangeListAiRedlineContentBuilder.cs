/*
 * Builds AI-redline markdown from ideal-format data that ChangeListIdealData.ReadAsync obtains
 * using the ideal-data service, the comparison id, the optional change-list path and the data
 * format. The view type is derived from the data format, not from a background job.
 */
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.ComparisonData.Reporting;
using Lornetec.Docx.Common;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.Exporters.ChangesReport
{
    public class ChangeListAiRedlineContentBuilder : IAiRedlineContentBuilder
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ChangeListAiRedlineContentBuilder));
        private readonly IIdealDataService _idealDataService;

        public ChangeListAiRedlineContentBuilder(IIdealDataService idealDataService)
        {
            _idealDataService = idealDataService;
        }

        public async Task<string> GenerateContentAsync(ComparisonId comparisonId,
            bool includeAllChanges,
            string title,
            FilePath? changeListPath = null,
            ComparisonDataFormat dataFormat = ComparisonDataFormat.Docx)
        {
            var json = await ChangeListIdealData
                .ReadAsync(_idealDataService, comparisonId, changeListPath, dataFormat, "AI-redline")
                .ConfigureAwait(false);

            // The options below always set IncludeAll, so a request for filtered changes still
            // reports every change. This warning records that case.
            if (!includeAllChanges)
                Log.Warn($"No viewer filter exists for comparison {comparisonId.Value}; reporting every change.");

            // No operation-id filter is passed, which is consistent with IncludeAll being set.
            var options = new AiRedlineOptions
            {
                ViewType = ChangeListIdealData.ViewTypeFor(dataFormat),
                IncludeAll = true,
                VisibleOperationIds = null,
                Title = title
            };

            return AiRedlineMarkdownGenerator.Generate(json, options);
        }
    }
}
