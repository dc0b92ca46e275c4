/*
 * Sends JSON queries over IPC to the desktop app and turns the replies into job change data, job
 * export options, document versions, open-document lists and profiles. Each query is an anonymous
 * object whose __type field names the query; it is serialized, handed to the blocking
 * _dataReceiver.SendQuery on a thread-pool thread, and the reply is checked for a prefix before
 * GetResponseContent extracts the JSON to deserialize. Failures are handled differently per query:
 * job queries return null, version lookups fall back to basic file info and then to an empty
 * array, the desktop open-document lookup degrades to an unavailable snapshot, and profile lookups
 * throw InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Lornetec.HttpListener.CompareTool.Models;
using Lornetec.HttpListener.CompareTool.Services.V2.OpenDocuments;
using Lornetec.Utilities.NetStandard.Logging;
using Lornetec.Utilities.NetStandard.Text;

namespace Lornetec.HttpListener.CompareTool.Services.V2;

/// <summary>
/// Service for handling on-demand queries from the compare UI back to the desktop app.
/// </summary>
public partial class QueryService : IDisposable
{
    /// <summary>
    /// Returns null when the reply lacks the "CONTENT:" prefix or when anything throws, so callers
    /// cannot tell "no data" from a failure. Deserializes with System.Text.Json, which matches
    /// property names case-sensitively by default.
    /// </summary>
    public async Task<JobChangesDataResult?> GetJobChangesDataAsync(string jobId)
    {
        try
        {
            _log.Info($"GetJobChangesData called for jobId: {jobId}");

            // Request job changes data through IPC
            var queryMessage = "QUERY:" + JsonSerializer.Serialize(new { __type = "GetJobChangesDataQuery", jobId });

            _log.Debug($"Sending IPC query: {queryMessage}");
            // Task.Run keeps the synchronous IPC call off the caller's thread while the reply is
            // awaited.
            var response = await Task.Run(() => _dataReceiver.SendQuery(queryMessage));
            _log.Debug($"Received IPC response length: {response.Length}");

            // Parse the JSON response from desktop app
            if (response.StartsWith("CONTENT:", StringComparison.Ordinal))
            {
                var jsonContent = GetResponseContent(response);
                _log.Debug($"Extracted JSON content length: {jsonContent.Length}");

                var changesResult =
                    System.Text.Json.JsonSerializer.Deserialize<JobChangesDataResult>(jsonContent);

                _log.Info($"Successfully deserialized changes data for job {jobId}");
                return changesResult;
            }
            else
            {
                // The whole reply is logged here, so a large error reply produces a large log
                // entry.
                _log.Warn($"Response does not start with CONTENT: - returning null. Response: {response}");
            }

            return null;
        }
        catch (Exception ex)
        {
            _log.Error($"Error getting job changes data for {jobId}: {ex.Message}", ex);
            // Return null indicating no data available
            return null;
        }
    }

    /// <summary>
    /// Follows the same steps as GetJobChangesDataAsync but deserializes with Newtonsoft.Json,
    /// which matches property names case-insensitively by default. The two serializers can
    /// therefore accept different JSON for similar payloads.
    /// </summary>
    public async Task<JobExportOptionsResult?> GetJobExportOptionsAsync(string jobId)
    {
        try
        {
            _log.Info($"GetJobExportOptions called for jobId: {jobId}");

            // Request job export options through IPC
            var queryMessage = "QUERY:" + JsonSerializer.Serialize(new { __type = "GetJobExportOptionsQuery", jobId });

            _log.Debug($"Sending IPC query: {queryMessage}");
            var response = await Task.Run(() => _dataReceiver.SendQuery(queryMessage));
            _log.Debug($"Received IPC response length: {response.Length}");

            // Parse the JSON response from desktop app
            if (response.StartsWith("CONTENT:", StringComparison.Ordinal))
            {
                var jsonContent = GetResponseContent(response);
                _log.Debug($"Extracted JSON content length: {jsonContent.Length}");

                var exportResult =
                    Newtonsoft.Json.JsonConvert.DeserializeObject<JobExportOptionsResult>(jsonContent);

                _log.Info($"Successfully deserialized export options for job {jobId}");
                return exportResult;
            }
            else
            {
                _log.Warn($"Response does not start with CONTENT: - returning null. Response: {response}");
            }

            return null;
        }
        catch (Exception ex)
        {
            _log.Error($"Error getting job export options for {jobId}: {ex.Message}", ex);
            // Return null indicating no data available
            return null;
        }
    }

    /// <summary>
    /// Gets all document versions by querying the desktop application.
    /// </summary>
    public async Task<DocumentVersion[]> GetDocumentVersionsAsync(string documentPath)
    {
        _log.Debug($"Getting document versions for path: {LinkRedaction.ForLog(documentPath)}");
        // The GUID identifies this lookup to the cancellation manager. Registration and
        // unregistration are both skipped when no manager is set.
        var taskId = Guid.NewGuid().ToString();
        // The timeout passed is the first element of the default DmsQuery timeouts tuple.
        _cancellationManager?.RegisterTask(taskId, TaskType.DmsQuery,
            $"Getting versions for {LogSanitizer.LogFilePath(documentPath)}",
            TaskTimeouts.GetDefaults(TaskType.DmsQuery).Item1);
        try
        {
            // The check sits inside the try, so an empty path is caught below and still ends in
            // FallbackToBasicFileInfo rather than reaching the caller.
            if (string.IsNullOrWhiteSpace(documentPath))
            {
                throw new ArgumentException("Document path cannot be empty", nameof(documentPath));
            }

            // Create the query to get all document versions
            var versionsQuery = new
            {
                __type = "GetDocumentVersionsQuery",
                path = documentPath
            };

            // Send the query to the desktop app via IPC
            var queryJson = JsonSerializer.Serialize(versionsQuery);
            // Unlike the job queries, this JSON is sent without a "QUERY:" prefix.
            var response = await Task.Run(() => _dataReceiver.SendQuery(queryJson));

            // Parse response
            if (response.StartsWith("ERR:", System.StringComparison.Ordinal))
            {
                var errorMessage = response.Substring("ERR:".Length);
                _log.Error($"Document versions query failed: {errorMessage}");

                // If it's an unknown query type, fall back to basic file info
                if (errorMessage.IndexOf("Unknown query type", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    _log.Warn(
                        "Desktop doesn't support GetDocumentVersionsQuery, falling back to basic file info");
                    // Chosen only when the error text contains "Unknown query type", matched
                    // ignoring case. If this fallback throws, the catch below runs it a second
                    // time.
                    return await FallbackToBasicFileInfo(documentPath);
                }

                // The catch below also handles this exception, so any other desktop error ends in
                // the same fallback as an unknown query type.
                throw new InvalidOperationException($"Document versions query failed: {errorMessage}");
            }

            // Any reply that does not start with "ERR:" is passed to GetResponseContent, whatever
            // prefix it has.
            var queryResponse =
                JsonSerializer.Deserialize<DocumentVersionsQueryResponse>(GetResponseContent(response));
            if (queryResponse == null)
            {
                throw new InvalidOperationException("Failed to parse document versions query response");
            }

            _log.Info(
                $"Found {queryResponse.Versions.Length} versions for document: {LinkRedaction.ForLog(documentPath)}");
            return queryResponse.Versions;
        }
        catch (Exception ex)
        {
            _log.Error($"Failed to get document versions for {LinkRedaction.ForLog(documentPath)}", ex);
            // When the fallback also fails, the method returns an empty array, so after the path
            // check a caller sees either versions or an empty array, never an exception.
            try
            {
                return await FallbackToBasicFileInfo(documentPath);
            }
            catch
            {
                return Array.Empty<DocumentVersion>();
            }
        }
        finally
        {
            // Runs on every exit path, including both fallbacks, so the registered task never
            // outlives the call.
            _cancellationManager?.UnregisterTask(taskId);
        }
    }

    /// <summary>
    /// Lists the Office documents currently open on the host's desktop, through the desktop's
    /// open-document IPC query that feeds <see cref="GetMergedOpenFilesAsync"/>.
    ///
    /// Best-effort throughout: any failure degrades to an unavailable snapshot.
    /// </summary>
    private async Task<NativeOpenDocumentsSnapshot> GetNativeOpenDocumentsAsync()
    {
        {
            // The caller keeps working when the desktop is unreachable or does not support the
            // query, because every failure maps to NativeOpenDocumentsSnapshot.Unavailable.
            try
            {
                var query = new { __type = "GetOpenOfficeDocumentsQuery" };
                var queryJson = JsonSerializer.Serialize(query);
                var response = await Task.Run(() => _dataReceiver.SendQuery(queryJson));
                // An empty or whitespace reply counts as unsupported, like an "ERR:" reply.
                if (string.IsNullOrWhiteSpace(response) || response.StartsWith("ERR:", System.StringComparison.Ordinal))
                {
                    _log.Debug($"Desktop did not enumerate open Office documents: {response}");
                    return NativeOpenDocumentsSnapshot.Unavailable;
                }

                var parsed = JsonSerializer.Deserialize<NativeOpenDocumentsQueryResponse>(
                    GetResponseContent(response));
                if (parsed is null)
                {
                    _log.Warn("Could not parse the desktop's open Office documents response");
                    return NativeOpenDocumentsSnapshot.Unavailable;
                }

                // The timestamp is parsed with the invariant culture. AssumeUniversal reads a
                // string without an offset as UTC, and AdjustToUniversal returns the value as UTC.
                // A missing or unparseable value leaves takenAt null, but the documents are still
                // returned.
                DateTime? takenAt = DateTime.TryParse(
                    parsed.TakenAtUtc,
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AssumeUniversal |
                    System.Globalization.DateTimeStyles.AdjustToUniversal,
                    out var parsedTakenAt)
                    ? parsedTakenAt
                    : null;

                return new NativeOpenDocumentsSnapshot(
                    parsed.Documents, parsed.HostsEnumerated, takenAt);
            }
            catch (Exception ex)
            {
                _log.Warn($"Could not enumerate open Office documents via the desktop: {ex.Message}");
                return NativeOpenDocumentsSnapshot.Unavailable;
            }
        }
    }

    /// <summary>
    /// The files registered by add-ins, merged with the documents open on the desktop.
    /// </summary>
    public async Task<OpenDocuments.MergedOpenFiles> GetMergedOpenFilesAsync()
    {
        {
            // The add-in registrations and the desktop snapshot are fetched one after the other,
            // not concurrently.
            var registeredByAddIn = await GetRegisteredOpenFilesAsync();
            var fromDesktop = await GetNativeOpenDocumentsAsync();
            // OpenDocumentsMerger.Merge supplies the combined rows and the withheld and unsaved
            // counts logged below.
            var merged = OpenDocumentsMerger.Merge(registeredByAddIn, fromDesktop);

            // Stamp the signed-in user onto the rows that have none.
            var userName = _idsUser.Username;
            foreach (var file in merged.Files)
            {
                // The ??= operator fills only null usernames, so a row that already has a name,
                // even an empty one, keeps it.
                file.Username ??= userName;
            }

            // Runs after the username step and works on the merged rows, so the returned object
            // reflects both steps.
            await EnrichDocVersionsAsync(merged.Files);

            _log.Debug(
                $"Open documents: {merged.Files.Count} listed " +
                $"({registeredByAddIn.Count} registered by add-ins, {fromDesktop.Documents.Count} found in Office, " +
                $"{merged.WithheldCount} withheld as closed, {merged.UnsavedCount} unsaved), " +
                $"hosts enumerated [{string.Join(", ", fromDesktop.HostsEnumerated)}]");

            return merged;
        }
    }

    /// <summary>
    /// Copies the merged rows into a new list and drops the merge counts and snapshot details.
    /// </summary>
    public async Task<List<OpenFileInfo>> GetOpenFilesAsync()
    {
        {
            var result = await GetMergedOpenFilesAsync();
            return result.Files.ToList();
        }
    }

    /// <summary>
    /// Both the "ERR:" reply and a null parse result throw InvalidOperationException, and the
    /// exception filter lets these reach the caller unchanged.
    /// </summary>
    public async Task<ProfilesResult> GetProfilesAsync()
    {
        {
            try
            {
                _log.Debug("Profiles requested");
                var query = new { __type = "GetProfilesQuery" };
                var queryJson = JsonSerializer.Serialize(query);
                var response = await Task.Run(() => _dataReceiver.SendQuery(queryJson));
                if (response.StartsWith("ERR:", System.StringComparison.Ordinal))
                {
                    var errorMessage = response.Substring("ERR:".Length);
                    _log.Error($"Profiles query failed: {errorMessage}");
                    throw new InvalidOperationException($"Profiles query failed: {errorMessage}");
                }
                // Malformed JSON makes the deserializer throw, and that exception is wrapped by
                // the catch below.
                var queryResponse = JsonSerializer.Deserialize<ProfilesQueryResponse>(GetResponseContent(response));
                if (queryResponse == null)
                {
                    throw new InvalidOperationException("Failed to parse profiles query response");
                }
                _log.Debug($"Profiles result: {queryResponse.Profiles.Length} profiles returned, current: {queryResponse.CurrentProfile}");
                return new ProfilesResult { Profiles = queryResponse.Profiles, CurrentProfile = queryResponse.CurrentProfile };
            }
            catch (Exception ex) when (ex is not InvalidOperationException)
            {
                _log.Error("Error during profiles query", ex);
                // Every exception that is not already an InvalidOperationException, including IPC
                // and parse failures, is rethrown as one with the original attached as the inner
                // exception.
                throw new InvalidOperationException("Internal server error during profiles query", ex);
            }
        }
    }
}
