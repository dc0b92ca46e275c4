using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.CompareTool.Exporters.ChangesReport;
using Lornetec.ComparisonData.Reporting;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.ChangesReport
{
    /// <summary>
    /// Native counterpart of <see cref="ChangeListChangesReportContentBuilder"/>. Reads the
    /// operation-id scope and review state from the live viewer client, so every native
    /// caller resolves the scope shown at the time of the request.
    /// </summary>
    public class NativeChangesReportContentBuilder : IChangesReportContentBuilder
    {
        /// <summary>
        /// Supplies the data path and the live viewer scope; comparisonId, changeListPath and
        /// dataFormat are ignored here.
        /// </summary>
        private readonly InteractiveViewerScopeSource _scopeSource;

        public NativeChangesReportContentBuilder(InteractiveViewerScopeSource scopeSource)
        {
            _scopeSource = scopeSource;
        }

        // async so that a missing data path surfaces as a faulted task, not from the call itself.
        public async Task<string> GenerateContentAsync(Lornetec.Utilities.NetStandard.ComparisonId comparisonId,
            string format, bool includeAllChanges, ChangesReportAudience audience,
            FilePath changeListPath = null, ComparisonDataFormat dataFormat = Lornetec.CompareTool.ComparisonDisplay.Services.ComparisonDataFormat.Docx)
        {
            // Checked first so a missing data file fails before asking the viewer for its scope.
            var dataPath = _scopeSource.RequireIdealDataPath("changes report generation");
            var scope = await _scopeSource.FetchOperationIdScopeAsync("changes report generation").ConfigureAwait(false);
            // Read after the scope arrives, pairing the scope with the file as it is at that
            // point.
            var idealData = File.ReadAllText(dataPath);

            // Review-state maps and tags default to empty collections so the generator never
            // receives null when the viewer omits them.
            var options = new ReportOptions
            {
                ViewType = InteractiveViewerScopeSource.ResolveViewType(scope),
                VisibleOperationIds = includeAllChanges
                    ? null
                    : InteractiveViewerScopeSource.ToVisibleIdSet(scope),
                OperationStatusMap = scope.OperationStatusMap
                                     ?? new Dictionary<string, string>(),
                OperationNotesMap = scope.OperationNotesMap
                                    ?? new Dictionary<string, string>(),
                OperationStatusTags = scope.OperationStatusTags
                                      ?? new List<OperationTag>(),
            };

            return ChangesReportContent.Generate(format, idealData, options, audience);
        }
    }
}
