/*
 * Answers a desktop cancel-job request by asking JobOperationsService to cancel the job and
 * turning its result into an IPC response: a Failed message when the cancellation is refused, or a
 * JSON object describing the job as cancelled. No exception handling is done here, so anything
 * CancelJob throws reaches the caller of Handle.
 */
using System.Text.Json;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.Ipc.NamedPipe;
using log4net;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.JobManagement
{
    /// <summary>
    /// Handle cancel job requests via IPC
    /// </summary>
    public class JobCancelHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(JobCancelHandler));
        private readonly JobOperationsService _backgroundJobService;

        public JobCancelHandler(
            JobOperationsService backgroundJobService
        )
        {
            _backgroundJobService = backgroundJobService;
        }

        public IpcMessageResponse Handle(CancelJobCommand query)
        {
            Log.Debug($"[Desktop IPC] Cancel job request for job: {query.JobId}");

            var result = _backgroundJobService.CancelJob(query.JobId);

            if (!result.IsSuccess)
            {
                return new IpcMessageResponse.Failed(result.ErrorMessage ?? "Unknown error");
            }

            // Status is always the fixed Cancelled string rather than a value read back from the
            // service, and JobId is taken from the result rather than from the query.
            var response = new
            {
                JobId = result.JobId,
                Status = JobStatus.Cancelled.ToStringValue(),
                Message = "Job cancelled successfully"
            };

            return new IpcMessageResponse.ContentResponse(JsonSerializer.Serialize(response));
        }
    }
}
