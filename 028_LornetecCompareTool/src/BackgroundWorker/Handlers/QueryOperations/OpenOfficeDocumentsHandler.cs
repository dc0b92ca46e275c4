/*
 * Answers a query for the Office documents that are currently open. It asks the probe for a
 * snapshot within a five-second budget, reshapes the snapshot into an anonymous object and returns
 * it as a JSON content response. Host values and the list of enumerated hosts are turned into
 * strings. Any exception becomes a Failed response instead of reaching the pipe.
 */
using System.Text.Json;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Office.OpenDocuments;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.QueryOperations;

public class OpenOfficeDocumentsHandler
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(OpenOfficeDocumentsHandler));
    private static readonly TimeSpan EnumerationBudget = TimeSpan.FromSeconds(5);

    private readonly OpenOfficeDocumentsProbe _probe;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ConvertToPrimaryConstructor")]
    public OpenOfficeDocumentsHandler(OpenOfficeDocumentsProbe probe)
    {
        _probe = probe;
    }

    public IpcMessageResponse Handle(GetOpenOfficeDocumentsQuery query)
    {
        try
        {
            // The five-second EnumerationBudget is passed to the probe with each request.
            OpenOfficeDocumentsSnapshot snapshot = _probe.GetSnapshot(EnumerationBudget);

            // Invariant culture keeps the snapshot timestamp text the same whatever the machine's
            // regional settings are.
            var payload = new
            {
                Documents = snapshot.Documents.Select(document => new { Host = document.Host.ToString(), document.FullName, document.Name, document.Active }).ToArray(),
                HostsEnumerated = snapshot.HostsEnumerated.Select(host => host.ToString()).ToArray(),
                SnapshotTakenAtUtc = snapshot.TakenAtUtc.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture)
            };

            Log.Debug($"Open Office documents query: {payload.Documents.Length} documents, " +
                      $"hosts enumerated [{string.Join(", ", payload.HostsEnumerated)}]");

            return new IpcMessageResponse.ContentResponse(JsonSerializer.Serialize(payload));
        }
        catch (Exception ex)
        {
            Log.Error($"Error in open Office documents query: {ex.Message}", ex);
            // The exception message is copied into the failure text the caller receives.
            return new IpcMessageResponse.Failed($"Open Office documents query failed: {ex.Message}");
        }
    }
}
