/*
 * Answers a recent-files query by reading the recent documents from local storage and keeping the
 * first query.Count entries in their stored order. It returns each entry's name, path, timestamp
 * and source as JSON under Files. Failures are logged and returned as a Failed response.
 */
using System.Globalization;
using System.Text.Json;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.CompareTool.Recent;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.QueryOperations;

public class RecentFilesHandler
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(RecentFilesHandler));

    private readonly IRecentDocumentsService _recentDocumentsService;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ConvertToPrimaryConstructor")]
    public RecentFilesHandler(IRecentDocumentsService recentDocumentsService)
    {
        _recentDocumentsService = recentDocumentsService;
    }

    public IpcMessageResponse Handle(GetRecentFilesQuery query)
    {
        try
        {
            Log.Debug($"Recent files query, count: {query.Count}");
            
            var rawRecentFiles = _recentDocumentsService.GetFromLocalStorage();
            Log.Debug($"Raw recent files from storage: {rawRecentFiles.Count}");
            
            // Logs at most five entries for diagnostics, however many files were requested.
            foreach (var file in rawRecentFiles.Take(5))
            {
                Log.Debug($"Recent file: {file.FileName}, Path: {file.Url}, Source: {file.Source}, Timestamp: {file.Timestamp}");
            }
            
            // Take caps the result at query.Count: with 10 stored files a count of 3 returns 3, a
            // count of 20 returns all 10, and zero or a negative count returns an empty array. The
            // timestamp format writes Z as a literal character under invariant culture and does
            // not convert the value to UTC.
            var recentFiles = rawRecentFiles
                .Take(query.Count)
                .Select(file => new
                {
                    Name = file.FileName.ToString(),
                    Path = file.Url,
                    Timestamp = file.Timestamp.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                    Source = file.Source.ToString()
                })
                .ToArray();
            
            Log.Debug($"Returning {recentFiles.Length} recent files after processing");
            
            return new IpcMessageResponse.ContentResponse(JsonSerializer.Serialize(new { Files = recentFiles }));
        }
        catch (Exception ex)
        {
            Log.Error($"Error in recent files query: {ex.Message}", ex);
            return new IpcMessageResponse.Failed($"Recent files query failed: {ex.Message}");
        }
    }
}
