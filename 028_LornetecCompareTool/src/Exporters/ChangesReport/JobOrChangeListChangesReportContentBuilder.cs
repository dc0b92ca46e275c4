/*
 * Chooses, for each changes-report request, between a background builder and a change-list
 * builder, both created once in the constructor. HasBackgroundJob asks the tracker factory for a
 * job under the comparison's id value. A non-null result sends the call to the background builder,
 * and anything else sends it to the builder backed by the ideal-data service. Format, audience and
 * the optional arguments pass through unchanged.
 */
using System;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.Exporters.ChangesReport;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.ChangesReport
{
    /// <summary>
    /// Selects the generation path: the running background job when one exists for the
    /// comparison, otherwise the change-list path based on the ideal data.
    /// </summary>
    public class JobOrChangeListChangesReportContentBuilder : IChangesReportContentBuilder
    {
        /// <summary>
        /// Shared with the background builder and called anew on each lookup, so no tracker
        /// instance is cached here.
        /// </summary>
        private readonly Func<JobTracker> _jobTracker;
        private readonly BackgroundChangesReportContentBuilder _backgroundChanges;
        private readonly ChangeListChangesReportContentBuilder _nativeChangeList;

        public JobOrChangeListChangesReportContentBuilder(
            Func<JobTracker> jobTracker,
            IIdealDataService idealDataService)
        {
            _jobTracker = jobTracker;
            _backgroundChanges = new BackgroundChangesReportContentBuilder(jobTracker);
            _nativeChangeList = new ChangeListChangesReportContentBuilder(idealDataService);
        }

        public Task<string> GenerateContentAsync(ComparisonId comparisonId, string format,
            bool includeAllChanges, ChangesReportAudience audience,
            FilePath changeListPath = null, ComparisonDataFormat dataFormat = Lornetec.CompareTool.ComparisonDisplay.Services.ComparisonDataFormat.Docx)
        {
            var useBackground = HasBackgroundJob(comparisonId);

            IChangesReportContentBuilder builder = useBackground ? _backgroundChanges : _nativeChangeList;
            return builder.GenerateContentAsync(comparisonId, format, includeAllChanges, audience,
                changeListPath, dataFormat);
        }

        /// <summary>
        /// Only a null job counts as absent; the job's own state is not inspected.
        /// </summary>
        private bool HasBackgroundJob(ComparisonId comparisonId)
            => _jobTracker().GetJob(comparisonId.Value) != null;
    }
}
