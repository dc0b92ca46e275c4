/*
 * Runs a multi-option export for a job on the desktop's behalf. The command's job, category,
 * option, file-name, config-item and zip settings are passed unchanged to
 * JobOperationsService.ExecuteJobMultiExport. The awaited result is either turned into a Failed
 * response or copied into a JobMultiExportExecutionResponse and serialized with System.Text.Json.
 * Exceptions raised while awaiting or mapping the export are logged and returned as a Failed
 * response prefixed with "Multi-export execution failed:".
 */
using System.Text.Json;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.Ipc.NamedPipe;
using ElraVan.WebHost;
using Lornetec.Utilities.NetFramework.Windows;
using log4net;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.JobManagement
{
    /// <summary>
    /// Response model for multi-export execution result
    /// </summary>
    public class JobMultiExportExecutionResponse
    {
        /// <summary>
        /// String members default to empty, so the serialized reply has "" rather than null for
        /// them, while the arrays and ZipPath stay null when the export supplies none.
        /// </summary>
        public string JobId { get; set; } = "";
        public string CategoryId { get; set; } = "";
        public bool Success { get; set; }
        public string Message { get; set; } = "";
        public string[]? ExportedFiles { get; set; }

        /// <summary>
        /// Array of temp file UUIDs for the exported files.
        /// </summary>
        public string[]? FileUuids { get; set; }

        /// <summary>
        /// If ZipOutput was requested, the path to the created zip file
        /// </summary>
        public string? ZipPath { get; set; }
    }

    /// <summary>
    /// Handle execute job multi-export requests via IPC
    /// </summary>
    public class JobMultiExportExecutionHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(JobMultiExportExecutionHandler));
        private readonly JobOperationsService _backgroundJobService;
        private readonly IDispatcherWrapper _dispatcher;

        public JobMultiExportExecutionHandler(
            JobOperationsService backgroundJobService,
            IDispatcherWrapper dispatcher
            )
        {
            _backgroundJobService = backgroundJobService;
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Handle execute job multi-export command from desktop
        /// </summary>
        public async Task<IpcMessageResponse> Handle(ExecuteJobMultiExportCommand query)
        {
            Log.Info($"[Desktop IPC] ===== JobMultiExportExecutionHandler.Handle ENTRY for job {query.JobId} =====");
            Log.Info($"[Desktop IPC] Execute multi-export request for job {query.JobId}, category: {query.CategoryId}, options: [{string.Join(", ", query.OptionIds)}]");

            try
            {
                Log.Info($"[Desktop IPC] About to call ExecuteJobMultiExport for job {query.JobId}");
                // ConfigureAwait(false) lets the rest of Handle continue on any thread instead of
                // returning to the captured context.
                var result = await _backgroundJobService.ExecuteJobMultiExport(
                    query.JobId,
                    query.CategoryId,
                    query.OptionIds,
                    query.OptionFileExtensions,
                    query.OptionFileNames,
                    query.ConfigItemIds,
                    query.ConfigItemValues,
                    query.ZipOutput).ConfigureAwait(false);
                Log.Info($"[Desktop IPC] ExecuteJobMultiExport completed, result IsSuccess: {result.IsSuccess}");
                Log.Info($"[Desktop IPC] FileUuids count: {result.FileUuids?.Length ?? 0}, ExportedFiles count: {result.ExportedFiles?.Length ?? 0}");
                if (result.FileUuids != null && result.FileUuids.Length > 0)
                {
                    Log.Info($"[Desktop IPC] FileUuids: [{string.Join(", ", result.FileUuids)}]");
                }

                // Only IsSuccess decides between a Failed reply and a content reply;
                // result.Success is not checked here and is copied into the reply as it stands.
                if (!result.IsSuccess)
                {
                    return new IpcMessageResponse.Failed(result.ErrorMessage ?? "Unknown error");
                }

                // Null JobId, CategoryId and Message from the service become empty strings, while
                // ExportedFiles, FileUuids and ZipPath are passed through, nulls included.
                var response = new JobMultiExportExecutionResponse
                {
                    JobId = result.JobId ?? string.Empty,
                    CategoryId = result.CategoryId ?? string.Empty,
                    Success = result.Success,
                    Message = result.Message ?? string.Empty,
                    ExportedFiles = result.ExportedFiles,
                    FileUuids = result.FileUuids,
                    ZipPath = result.ZipPath
                };

                Log.Info($"[Desktop IPC] Response FileUuids: {response.FileUuids?.Length ?? 0} items");
                // Default serializer options keep the PascalCase property names as keys, such as
                // FileUuids and ZipPath.
                return new IpcMessageResponse.ContentResponse(JsonSerializer.Serialize(response));
            }
            catch (Exception ex)
            {
                Log.Error($"[Desktop IPC] Exception in multi-export handler for job {query.JobId}: {ex.Message}", ex);
                return new IpcMessageResponse.Failed($"Multi-export execution failed: {ex.Message}");
            }
        }
    }
}
