/*
 * Builds the export choices for one job. It asks JobOperationsService for the next-step categories
 * and then the job status, and it takes the comparison type from that status. It then serializes
 * jobId, comparisonType, categories and a null error with Newtonsoft.Json into a content response.
 * Any exception from either service call or from serialization is turned into a Failed response.
 */
using System.Text.Json;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.Ipc.NamedPipe;
using log4net;
using Newtonsoft.Json;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.JobManagement
{
    /// <summary>
    /// Handle get job export options requests via IPC
    /// </summary>
    public class JobExportOptionsHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(JobExportOptionsHandler));
        private readonly JobOperationsService _backgroundJobService;

        public JobExportOptionsHandler(
            JobOperationsService backgroundJobService
        )
        {
            _backgroundJobService = backgroundJobService;
        }

        public IpcMessageResponse Handle(GetJobExportOptionsQuery query)
        {
            Log.Info($"GetJobExportOptionsQuery received for job: {query.JobId}");

            try
            {
                Log.Debug($"Calling BackgroundJobService.GetNextStepCategories for job: {query.JobId}");
                var exportCategories = _backgroundJobService.GetNextStepCategories(query.JobId);
                Log.Debug($"Retrieved {exportCategories.Length} export categories");

                // Get job details to extract comparison type
                var jobStatus = _backgroundJobService.GetJobStatus(query.JobId);
                // A failed status lookup does not fail the request; it only makes the comparison
                // type "unknown".
                var comparisonType = GetComparisonType(jobStatus);
                Log.Debug($"Job details - ComparisonType: {comparisonType}");

                // Create the result response object
                var result = new
                {
                    jobId = query.JobId,
                    comparisonType = comparisonType,
                    categories = exportCategories,
                    error = (string?)null
                };

                // The anonymous object's lower-case names become the JSON keys as written, and
                // error is null on every successful reply.
                var json = JsonConvert.SerializeObject(result);
                Log.Debug($"Serialized JobExportOptionsResult: {json.Substring(0, Math.Min(200, json.Length))}...");

                var response = new IpcMessageResponse.ContentResponse(json);
                Log.Info($"Returning ContentResponse for job {query.JobId}");
                return response;
            }
            catch (Exception ex)
            {
                Log.Error($"Exception in GetJobExportOptionsQuery handler for job {query.JobId}: {ex.Message}", ex);
                return new IpcMessageResponse.Failed($"Handler exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns "unknown" when the status call failed, when JobStatus is null or when its
        /// ComparisonType is null; otherwise it returns the checked comparison type string, so the
        /// result is never null.
        /// </summary>
        private static string GetComparisonType(BackgroundJobStatusResult jobStatus)
        {
            if (!jobStatus.IsSuccess || jobStatus.JobStatus?.ComparisonType is null)
            {
                return "unknown";
            }
            return jobStatus.JobStatus.ComparisonType;
        }
    }
}
