using System.IO;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.CompareTool.Exporters.ChangesReport;
using Lornetec.ComparisonData.Reporting;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.ChangesReport
{
    /// <summary>
    /// Native counterpart of <see cref="ChangeListChangesReportContentBuilder"/> for the AI
    /// redline markdown. Reads the visible-operation scope from the live viewer client, so every
    /// native caller resolves the scope shown at the time of the request.
    /// </summary>
    public class NativeAiRedlineContentBuilder : IAiRedlineContentBuilder
    {
        /// <summary>
        /// Supplies the data path and the live viewer scope; comparisonId, changeListPath and
        /// dataFormat are not used by this builder.
        /// </summary>
        private readonly InteractiveViewerScopeSource _scopeSource;

        public NativeAiRedlineContentBuilder(InteractiveViewerScopeSource scopeSource)
        {
            _scopeSource = scopeSource;
        }

        // async so that a missing data path surfaces as a faulted task, not from the call itself.
        public async Task<string> GenerateContentAsync(Lornetec.Utilities.NetStandard.ComparisonId comparisonId,
            bool includeAllChanges, string title, FilePath changeListPath = null,
            ComparisonDataFormat dataFormat = Lornetec.CompareTool.ComparisonDisplay.Services.ComparisonDataFormat.Docx)
        {
            // Checked before the viewer round-trip so a missing file fails without a transport
            // request.
            var dataPath = _scopeSource.RequireIdealDataPath("AI-redline generation");
            var scope = await _scopeSource.FetchOperationIdScopeAsync("AI-redline generation").ConfigureAwait(false);
            // Read after the scope fetch, so the file contents are those on disk once the viewer
            // has answered.
            var idealData = File.ReadAllText(dataPath);

            // An empty or null ViewType in the scope leaves the default report view type instead
            // of throwing.
            var options = new AiRedlineOptions
            {
                ViewType = InteractiveViewerScopeSource.ResolveViewType(scope),
                IncludeAll = includeAllChanges,
                VisibleOperationIds = includeAllChanges
                    ? null
                    : InteractiveViewerScopeSource.ToVisibleIdSet(scope),
                Title = title,
            };

            return AiRedlineMarkdownGenerator.Generate(idealData, options);
        }
    }
}
