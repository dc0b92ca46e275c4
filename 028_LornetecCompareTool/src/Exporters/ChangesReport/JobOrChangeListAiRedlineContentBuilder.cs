/*
 * Routes each AI-redline request to one of two builders created once in the constructor: if the
 * job tracker returns a job for the comparison's id value, the background builder handles it;
 * otherwise the change-list builder backed by the ideal-data service does. All arguments,
 * including the optional path and data format, are forwarded unchanged.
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
    public class JobOrChangeListAiRedlineContentBuilder : IAiRedlineContentBuilder
    {
        /// <summary>
        /// Invoked on every request rather than resolved once, so each lookup uses whatever tracker
        /// the factory returns at that moment.
        /// </summary>
        private readonly Func<JobTracker> _jobTracker;
        private readonly BackgroundAiRedlineContentBuilder _background;
        private readonly ChangeListAiRedlineContentBuilder _changeList;

        public JobOrChangeListAiRedlineContentBuilder(
            Func<JobTracker> jobTracker,
            IIdealDataService idealDataService)
        {
            _jobTracker = jobTracker;
            _background = new BackgroundAiRedlineContentBuilder(jobTracker);
            _changeList = new ChangeListAiRedlineContentBuilder(idealDataService);
        }

        public Task<string> GenerateContentAsync(ComparisonId comparisonId,
            bool includeAllChanges, string title, FilePath changeListPath = null,
            ComparisonDataFormat dataFormat = Lornetec.CompareTool.ComparisonDisplay.Services.ComparisonDataFormat.Docx)
        {
            // Decided per call: a job registered or removed between two requests switches the
            // builder for the next one.
            var useBackground = _jobTracker().GetJob(comparisonId.Value) != null;

            IAiRedlineContentBuilder builder = useBackground ? _background : _changeList;
            return builder.GenerateContentAsync(comparisonId, includeAllChanges, title, changeListPath, dataFormat);
        }
    }
}
