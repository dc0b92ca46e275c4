/*
 * Answers a job-status query by asking the JobOperationsService passed to the constructor for the
 * job and copying its status fields into a JobStatusResponse, which is serialized with
 * System.Text.Json and sent as content. A lookup that reports failure becomes a Failed response
 * instead. There is no try/catch here, so an exception from the service or the serializer
 * propagates to whoever called Handle.
 */
using log4net;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.Ipc.NamedPipe;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.JobManagement
{
    public class JobStatusHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(JobStatusHandler));
        /// <summary>
        /// Supplied by the constructor; the handler keeps no other per-instance state.
        /// </summary>
        private readonly JobOperationsService _backgroundJobService;

        public JobStatusHandler(JobOperationsService backgroundJobService)
        {
            _backgroundJobService = backgroundJobService;
        }

        public IpcMessageResponse Handle(GetJobStatusQuery query)
        {
            Log.Debug($"[Desktop IPC] Received GetJobStatusQuery for job: {query.JobId}");

            var statusResult = _backgroundJobService.GetJobStatus(query.JobId);

            if (!statusResult.IsSuccess)
            {
                // A failed result with a null message still yields a non-null reason, "Unknown
                // error".
                return new IpcMessageResponse.Failed(statusResult.ErrorMessage ?? "Unknown error");
            }

            // Every field is copied one to one; a field added to the job status appears in the
            // reply only if it is also copied here.
            var response = new JobStatusResponse
            {
                JobId = statusResult.JobStatus.JobId,
                Status = statusResult.JobStatus.Status,
                ProgressPercentage = statusResult.JobStatus.ProgressPercentage,
                ProgressMessage = statusResult.JobStatus.ProgressMessage,
                CurrentStep = statusResult.JobStatus.CurrentStep,
                CurrentStepEstimateMs = statusResult.JobStatus.CurrentStepEstimateMs,
                CurrentStepStartTime = statusResult.JobStatus.CurrentStepStartTime,
                ErrorMessage = statusResult.JobStatus.ErrorMessage,
                CreatedAt = statusResult.JobStatus.CreatedAt,
                CompletedAt = statusResult.JobStatus.CompletedAt,
                ComparisonType = statusResult.JobStatus.ComparisonType,
                ResultFiles = statusResult.JobStatus.ResultFiles,
                ChangesJsonPath = statusResult.JobStatus.ChangesJsonPath
            };

            var jsonResponse = System.Text.Json.JsonSerializer.Serialize(response);
            // Logged after serialization, so a serialization exception skips this line.
            Log.Debug($"[Desktop IPC] Job {query.JobId}: {statusResult.JobStatus.Status} ({statusResult.JobStatus.ProgressPercentage}%)");

            return new IpcMessageResponse.ContentResponse(jsonResponse);
        }
    }
}
