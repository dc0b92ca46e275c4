/*
 * Opens a viewer for a job by calling the asynchronous JobOperationsService.OpenViewerForJob and
 * blocking until it completes. A reported failure becomes a Failed response with the service's
 * message, or "Unknown error" when that is null. Success becomes a small JSON JobViewerResponse
 * with fixed status and message text. Any exception, including one raised by the awaited task, is
 * caught and returned as a Failed response prefixed with "Handler exception: ".
 */
using System;
using log4net;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.Ipc.NamedPipe;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.JobManagement
{
    public class JobViewerHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(JobViewerHandler));
        private readonly JobOperationsService _backgroundJobService;

        public JobViewerHandler(JobOperationsService backgroundJobService)
        {
            _backgroundJobService = backgroundJobService;
        }

        public IpcMessageResponse Handle(OpenViewerForJobCommand query)
        {
            Log.Info($"OpenViewerForJobCommand received for job: {query.JobId}");

            try
            {
                Log.Debug($"Calling BackgroundJobService.OpenViewerForJob for job: {query.JobId}");
                // GetAwaiter().GetResult() blocks the calling thread and rethrows the task's own
                // exception rather than an AggregateException, so the catch below sees the
                // original message.
                var result = _backgroundJobService.OpenViewerForJob(query.JobId).GetAwaiter().GetResult();
                Log.Debug($"BackgroundJobService returned - IsSuccess: {result.IsSuccess}");

                if (!result.IsSuccess)
                {
                    Log.Warn($"BackgroundJobService failed - ErrorMessage: {result.ErrorMessage}");
                    var failedResponse = new IpcMessageResponse.Failed(result.ErrorMessage ?? "Unknown error");
                    Log.Info($"Returning Failed response: {failedResponse}");
                    return failedResponse;
                }

                Log.Debug("Viewer opened successfully - building response object");
                var response = new JobViewerResponse
                {
                    JobId = result.JobId ?? string.Empty,
                    Status = "viewer_opened",
                    Message = "Viewer opened successfully"
                };

                Log.Debug($"Serializing open viewer response");
                var jsonResponse = System.Text.Json.JsonSerializer.Serialize(response);
                Log.Debug($"Serialized open viewer response: {jsonResponse}");

                var contentResponse = new IpcMessageResponse.ContentResponse(jsonResponse);
                Log.Info($"Returning ContentResponse for job {query.JobId}");
                return contentResponse;
            }
            catch (Exception ex)
            {
                // The exception object is passed to the logger too, so the stack trace reaches the
                // log even though the response carries only the message.
                Log.Error($"Exception in OpenViewerForJobCommand handler for job {query.JobId}: {ex.Message}", ex);
                return new IpcMessageResponse.Failed($"Handler exception: {ex.Message}");
            }
        }
    }
}
