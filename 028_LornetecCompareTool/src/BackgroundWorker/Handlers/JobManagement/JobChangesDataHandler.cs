/*
 * Serves a job's changes data to the desktop over IPC. It fetches the data from
 * JobOperationsService, copies four of its fields into an anonymous object and returns that object
 * as a JSON content response. Service failures become Failed responses carrying the service's
 * message. Any exception thrown while fetching, checking or serializing is caught and returned as
 * a Failed response prefixed with "Handler exception:".
 */
using System.Text.Json;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.Ipc.NamedPipe;
using log4net;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.JobManagement
{
    /// <summary>
    /// Handle get job changes data requests via IPC
    /// </summary>
    public class JobChangesDataHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(JobChangesDataHandler));
        private readonly JobOperationsService _backgroundJobService;

        public JobChangesDataHandler(
            JobOperationsService backgroundJobService
        )
        {
            _backgroundJobService = backgroundJobService;
        }

        public IpcMessageResponse Handle(GetJobChangesDataQuery query)
        {
            Log.Info($"GetJobChangesDataQuery received for job: {query.JobId}");

            try
            {
                Log.Debug($"Calling BackgroundJobService.GetJobChangesData for job: {query.JobId}");
                var result = _backgroundJobService.GetJobChangesData(query.JobId);
                Log.Debug($"BackgroundJobService returned - IsSuccess: {result.IsSuccess}");

                if (!result.IsSuccess)
                {
                    Log.Warn($"BackgroundJobService failed - ErrorMessage: {result.ErrorMessage}");
                    // A missing error message is replaced by "Unknown error", so the Failed
                    // response always carries text.
                    var failedResponse = new IpcMessageResponse.Failed(result.ErrorMessage ?? "Unknown error");
                    Log.Info($"Returning Failed response: {failedResponse}");
                    return failedResponse;
                }

                Log.Debug($"Changes data retrieved successfully - wrapping in JobChangesDataResult");
                // This line is reached only when IsSuccess is true, but the data still goes
                // through AssertNotNull, and anything thrown there ends in the catch below.
                var changesData = result.ChangesData.AssertNotNull();

                // System.Text.Json keeps the anonymous property names as written, so the JSON keys
                // are JobId, ChangesJsonContent, ComparisonType and DataFormat.
                var changesJsonString = JsonSerializer.Serialize(new
                {
                    JobId = changesData.JobId,
                    ChangesJsonContent = changesData.ChangesJsonContent,
                    ComparisonType = changesData.ComparisonType,
                    DataFormat = changesData.DataFormat
                });
                Log.Debug($"Serialized result length: {changesJsonString.Length} characters");
                Log.Info($"Job comparison type: {changesData.ComparisonType}");
                var response = new IpcMessageResponse.ContentResponse(changesJsonString);
                Log.Info($"Returning ContentResponse for job {query.JobId}");
                Log.Debug($"ContentResponse type: {response.GetType().Name}");
                // At most the first 300 characters are logged: a 1,200-character result logs
                // characters 0 to 299, and a 50-character one logs all 50; "..." is appended
                // either way.
                Log.Debug($"Full IPC response: {response.Result.Substring(0, Math.Min(300, response.Result.Length))}...");
                return response;
            }
            catch (Exception ex)
            {
                Log.Error($"Exception in GetJobChangesDataQuery handler for job {query.JobId}: {ex.Message}", ex);
                return new IpcMessageResponse.Failed($"Handler exception: {ex.Message}");
            }
        }
    }
}
