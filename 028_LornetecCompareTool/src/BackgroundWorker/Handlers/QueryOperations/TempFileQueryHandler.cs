/*
 * Looks up a temporary file by UUID in TempFileRegistry and returns its path, name, size and
 * existence flag as JSON. A null path from the registry yields a Failed "File not found" response
 * instead.
 */
using System.Text.Json;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Exporters;
using Lornetec.CompareTool.Ipc.NamedPipe;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.QueryOperations
{
    /// <summary>
    /// Handler for temporary file registry queries via IPC
    /// </summary>
    public class TempFileQueryHandler
    {
        private readonly TempFileRegistry _tempFileRegistry;

        public TempFileQueryHandler(TempFileRegistry tempFileRegistry)
        {
            _tempFileRegistry = tempFileRegistry;
        }

        /// <summary>
        /// Handle get temp file query from desktop
        /// </summary>
        public IpcMessageResponse Handle(GetTempFileQuery query)
        {
            var filePath = _tempFileRegistry.GetFilePath(query.Uuid);

            if (filePath == null)
            {
                return new IpcMessageResponse.Failed($"File not found for UUID: {query.Uuid}");
            }

            // File info is fetched in a separate call and may be null; the reply then still
            // carries the path but reports the name as "unknown", the size as 0 and exists as
            // false.
            var fileInfo = _tempFileRegistry.GetFileInfo(query.Uuid);

            var result = new
            {
                uuid = query.Uuid,
                filePath = filePath,
                fileName = fileInfo?.FileName ?? "unknown",
                fileSize = fileInfo?.FileSizeBytes ?? 0,
                exists = fileInfo?.Exists ?? false
            };

            return new IpcMessageResponse.ContentResponse(JsonSerializer.Serialize(result));
        }
    }
}
