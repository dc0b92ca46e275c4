using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Lornetec.HttpListener.CompareTool.Services.V2.OpenDocuments;

namespace Lornetec.HttpListener.CompareTool.Services.V2;

/// <summary>
/// The open-document merge and the DMS access check the v2 controllers call, sent over this
/// service's own pipe client in the "QUERY:{type: ...}" form the desktop parses.
/// </summary>
public partial class QueryService
{
    /// <summary>
    /// Lists the Office documents currently open on the host's desktop. Best-effort throughout:
    /// any failure degrades to an unavailable snapshot.
    /// </summary>
    private async Task<NativeOpenDocumentsSnapshot> GetNativeOpenDocumentsAsync()
    {
        try
        {
            var queryMessage = $"QUERY:{JsonSerializer.Serialize(new { type = "GetOpenOfficeDocumentsQuery" })}";
            var response = await Task.Run(() => _client.PushMessage(queryMessage));
            // An empty reply is handled like an ERR reply: the desktop could not list open
            // documents, so the snapshot is unavailable rather than empty.
            if (string.IsNullOrWhiteSpace(response) || response.StartsWith("ERR:", StringComparison.Ordinal))
            {
                Log.Debug($"Desktop did not enumerate open Office documents: {response}");
                return NativeOpenDocumentsSnapshot.Unavailable;
            }

            var parsed = JsonSerializer.Deserialize<NativeOpenDocumentsQueryResponse>(
                ExtractJsonFromResponse(response), _deserializationOptions);
            if (parsed is null)
            {
                Log.Warn("Could not parse the desktop's open Office documents response");
                return NativeOpenDocumentsSnapshot.Unavailable;
            }

            DateTime? takenAt = DateTime.TryParse(
                parsed.TakenAtUtc,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal |
                System.Globalization.DateTimeStyles.AdjustToUniversal,
                out var parsedTakenAt)
                ? parsedTakenAt
                : null;

            return new NativeOpenDocumentsSnapshot(parsed.Documents, parsed.HostsEnumerated, takenAt);
        }
        catch (Exception ex)
        {
            Log.Warn($"Could not enumerate open Office documents via the desktop: {ex.Message}");
            return NativeOpenDocumentsSnapshot.Unavailable;
        }
    }

    /// <summary>
    /// The files registered by add-ins (heartbeats), merged with the documents open on the desktop.
    /// </summary>
    public async Task<MergedOpenFiles> GetMergedOpenFilesAsync()
    {
        // Add-in registrations are read before the desktop is asked. A desktop failure never
        // throws here; it arrives as an unavailable snapshot, so the merge always runs.
        var registeredByAddIn = await GetOpenFilesAsync();
        var fromDesktop = await GetNativeOpenDocumentsAsync();
        var merged = OpenDocumentsMerger.Merge(registeredByAddIn, fromDesktop);

        Log.Debug(
            $"Open documents: {merged.Files.Count} listed " +
            $"({registeredByAddIn.Count} registered by add-ins, {fromDesktop.Documents.Count} found in Office, " +
            $"{merged.WithheldCount} withheld as closed, {merged.UnsavedCount} unsaved), " +
            $"hosts enumerated [{string.Join(", ", fromDesktop.HostsEnumerated)}]");

        return merged;
    }

    /// <summary>
    /// Checks each URL with the desktop's DMS query, keeping input order. A URL the desktop
    /// cannot check is reported as an error for that URL alone.
    /// </summary>
    public async Task<DmsValidationResult[]> ValidateDmsAccessAsync(string[] urls)
    {
        if (urls == null || urls.Length == 0)
        {
            return Array.Empty<DmsValidationResult>();
        }

        var results = new List<DmsValidationResult>(urls.Length);
        foreach (var url in urls)
        {
            try
            {
                var check = await CheckDmsAsync(url);
                results.Add(new DmsValidationResult
                {
                    Url = url,
                    Accessible = check.IsDms,
                    Reason = check.IsDms ? DmsValidationFailureReason.Ok : DmsValidationFailureReason.NotDms,
                    Details = check.IsDms ? "URL is accessible" : "Not a DMS file"
                });
            }
            catch (Exception ex)
            {
                Log.Error($"DMS validation failed for one URL: {ex.Message}", ex);
                results.Add(new DmsValidationResult
                {
                    Url = url,
                    Accessible = false,
                    Reason = DmsValidationFailureReason.Error,
                    Details = $"Validation error: {ex.Message}"
                });
            }
        }

        return results.ToArray();
    }
}
