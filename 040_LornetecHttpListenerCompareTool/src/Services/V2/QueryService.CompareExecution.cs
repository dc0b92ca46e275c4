/*
 * Runs document comparisons and related file work by sending queries to the desktop application
 * through SendQueryToDesktop and turning its text replies into results or exceptions.
 * ExecuteCompareAsync builds a comparison URL, sends it, and either returns right away with a
 * desktop-issued ID that it records in the shared _activeJobs map under _lock (background mode),
 * or waits and classifies the reply text (normal mode). Replies starting with "ERR:" are routed by
 * error code into password, Purview protection, network share or generic exceptions. Upload
 * methods store bytes with the file token service and hand back its token. The two resolver
 * methods turn such tokens into either a stored file path or prefixed URL-safe base64. A batch
 * query checks many URLs for DMS status in one request.
 */
using System.Diagnostics;
using System.Text.Json;
using Lornetec.HttpListener.CompareTool.Exceptions;
using Lornetec.HttpListener.CompareTool.Models;
using Lornetec.HttpListener.CompareTool.Services.V2;
using Lornetec.Settings;
using Lornetec.Utilities.NetStandard.Base64;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights;
using Lornetec.HttpListener.CompareTool;

namespace Lornetec.HttpListener.CompareTool.Services.V2;

/// <summary>
/// Handles comparison queries by forwarding them to the CompareTool.Desktop application
/// </summary>
public partial class QueryService : IDisposable
{
    /// <summary>
    /// Each call gets its own monitor task ID, registered here and removed in the finally block, so
    /// every exit path clears it from the monitor.
    /// </summary>
    public async Task<CompareResult> ExecuteCompareAsync(CompareRequest request)
    {
        // Create and register the overarching task for this comparison
        var taskId = Guid.NewGuid().ToString();
        var (defaultTimeout, warningTimeout) = TaskTimeouts.GetDefaults(TaskType.Comparison);
        // The monitor is optional; with _comparisonMonitor null, registration and the later
        // unregistration are both skipped. The label falls back to "redline" when no comparison
        // type is given.
        _comparisonMonitor?.RegisterTask(taskId, TaskType.Comparison, $"Processing comparison ({request.ComparisonType ?? "redline"})", defaultTimeout);

        try
        {
            // Check if background mode is requested
            if (request.BackgroundMode == true)
            {
                // Background mode: return immediately with comparison ID
                var backgroundUrl = await BuildComparisonUrlAsync(request, isBackgroundMode: true);
                _logger.Info($"Background mode comparison URL: {backgroundUrl}");

                // Task.Run moves the desktop round trip onto a thread-pool thread.
                var backgroundResponse = await Task.Run(() => SendQueryToDesktop(backgroundUrl));

                _logger.Info($"Desktop response for background comparison: {backgroundResponse}");

                // An ordinal prefix check means only an exact upper-case "ERR:" at the very start
                // counts as an error reply; anything else is treated as JSON.
                if (backgroundResponse.StartsWith("ERR:", StringComparison.Ordinal))
                {
                    // A structured error is honoured only when it parses and its Error flag is
                    // true; otherwise control falls through to the plain-text path below.
                    var structuredError = TryParseDesktopError(backgroundResponse);
                    if (structuredError != null && structuredError.Error)
                    {
                        // The checks run in a fixed order, password codes first, then Purview
                        // codes, then network share codes, and the first match decides which
                        // exception is thrown. Any other code becomes a generic
                        // InvalidOperationException.
                        if (structuredError.ErrorCode == "PASSWORD_REQUIRED" || structuredError.ErrorCode == "INCORRECT_PASSWORD")
                        {
                            _logger.Info($"Password error from Desktop (background mode): {structuredError.ErrorCode}");
                            throw ConvertToStructuredException(request, structuredError);
                        }

                        if (MipErrorCodes.IsMipErrorCode(structuredError.ErrorCode))
                        {
                            _logger.Info($"Purview protection error from Desktop (background mode): {structuredError.ErrorCode}");
                            throw ConvertToMipStructuredException(structuredError);
                        }

                        if (NetworkShareErrorCodes.IsNetworkShareErrorCode(structuredError.ErrorCode))
                        {
                            _logger.Info($"Network share consent error from Desktop (background mode): {structuredError.ErrorCode}");
                            throw ConvertToNetworkShareException(structuredError);
                        }

                        throw new InvalidOperationException(structuredError.ErrorMessage ?? "Comparison failed");
                    }

                    // Substring(4) drops the four characters of "ERR:", so "ERR: file locked"
                    // yields "file locked".
                    var errorMessage = backgroundResponse.Substring(4).Trim();
                    _logger.Warn($"Desktop returned non-structured error (background mode): {errorMessage}");
                    throw new InvalidOperationException(errorMessage);
                }

                var cleanedBackground = CleanJsonResponse(backgroundResponse);
                // Values in a Dictionary<string, object> come back as JsonElement, whose ToString
                // gives the raw text of the ID. For a string value that is the value itself.
                var backgroundJson = JsonSerializer.Deserialize<Dictionary<string, object>>(cleanedBackground);
                string comparisonId;

                // Validate that Desktop provided a valid ComparisonId
                if (backgroundJson?.TryGetValue("ComparisonId", out var comparisonIdObj) == true &&
                    comparisonIdObj != null && !string.IsNullOrEmpty(comparisonIdObj.ToString()))
                {
                    // Desktop must supply the ID in background mode, because that ID is the only
                    // handle later status lookups can use; a missing, null or empty value aborts
                    // the request.
                    comparisonId = comparisonIdObj.ToString()!;
                }
                else
                {
                    _logger.Error($"Desktop response missing or empty ComparisonId: {cleanedBackground}");
                    throw new InvalidOperationException("Desktop failed to provide a valid comparison ID");
                }

                // Register the background job
                var jobInfo = new ComparisonJobInfo
                {
                    JobId = comparisonId,
                    Status = "queued",
                    OriginalRequest = request,
                    Username = _userSession.Username
                };

                // _activeJobs is shared with the other parts of this class, so writes go through
                // _lock. Assigning by indexer replaces any job already stored under the same ID
                // instead of throwing.
                lock (_lock)
                {
                    _activeJobs[comparisonId] = jobInfo;
                }

                return new CompareResult
                {
                    ComparisonId = comparisonId,
                    Status = "queued",
                    Message = "Background comparison started"
                };
            }

            // Normal mode: wait for completion
            var comparisonUrl = await BuildComparisonUrlAsync(request, isBackgroundMode: false);
            // Unlike background mode, this path does not read an ID from the reply.
            var response = await Task.Run(() => SendQueryToDesktop(comparisonUrl));

            // Error handling mirrors the background branch, with the same code order and
            // fallbacks.
            if (response.StartsWith("ERR:", StringComparison.Ordinal))
            {
                var structuredError = TryParseDesktopError(response);
                if (structuredError != null && structuredError.Error)
                {
                    if (structuredError.ErrorCode == "PASSWORD_REQUIRED" || structuredError.ErrorCode == "INCORRECT_PASSWORD")
                    {
                        _logger.Info($"Password error from Desktop: {structuredError.ErrorCode}");
                        throw ConvertToStructuredException(request, structuredError);
                    }

                    if (MipErrorCodes.IsMipErrorCode(structuredError.ErrorCode))
                    {
                        _logger.Info($"Purview protection error from Desktop: {structuredError.ErrorCode}");
                        throw ConvertToMipStructuredException(structuredError);
                    }

                    if (NetworkShareErrorCodes.IsNetworkShareErrorCode(structuredError.ErrorCode))
                    {
                        _logger.Info($"Network share consent error from Desktop: {structuredError.ErrorCode}");
                        throw ConvertToNetworkShareException(structuredError);
                    }

                    throw new InvalidOperationException(structuredError.ErrorMessage ?? "Comparison failed");
                }

                var errorMessage = response.Substring(4).Trim();
                _logger.Warn($"Desktop returned non-structured error: {errorMessage}");
                throw new InvalidOperationException(errorMessage);
            }

            // Parse result
            var result = new CompareResult();
            // In normal mode the returned ComparisonId is a fresh GUID made here, not anything
            // Desktop reported, and it is not added to _activeJobs.
            var comparisonId_normal = Guid.NewGuid().ToString();

            // The reply is matched by case-sensitive substring, and success is tested before
            // queued, so a reply containing both "OK" and "QUEUED" reads as completed. A reply
            // with none of the three words is reported as failed, and its raw text becomes the
            // message.
            if (response.Contains("SUCCESS") || response.Contains("OK"))
            {
                result.ComparisonId = comparisonId_normal;
                result.Status = "completed";
                result.Message = "Comparison completed successfully";
            }
            else if (response.Contains("QUEUED"))
            {
                result.ComparisonId = comparisonId_normal;
                result.Status = "queued";
                result.Message = "Comparison queued for processing";
            }
            else
            {
                result.ComparisonId = comparisonId_normal;
                result.Status = "failed";
                result.Message = response;
            }

            return result;
        }
        catch (DesktopStructuredErrorException)
        {
            // Re-throw structured errors so the controller can handle them properly
            throw;
        }
        catch (Exception ex)
        {
            // Every other exception, including the InvalidOperationExceptions thrown above, is
            // wrapped again. A message therefore reads "Comparison failed: " followed by the inner
            // message.
            throw new InvalidOperationException($"Comparison failed: {ex.Message}", ex);
        }
        finally
        {
            // Always unregister the task
            _comparisonMonitor?.UnregisterTask(taskId);
            _logger.Debug($"Task {taskId} unregistered");
        }
    }




    /// <summary>
    /// Resolves a token to the path of the existing file it refers to.
    /// </summary>
    private async Task<string> ResolveTokenToTempFileAsync(string token)
    {
        // The token service is optional, so a missing one is reported before any lookup.
        if (_fileTokenService == null)
        {
            throw new InvalidOperationException("File token service not available for token resolution");
        }

        _logger.Debug($"[ResolveTokenToTempFile] Resolving token using FileTokenService: {token}");

        // Use FileTokenService to resolve to existing file path instead of creating temp files
        var existingFilePath = await _fileTokenService.ResolveTokenToFilePathAsync(token);

        // A null path means the token is unknown or has expired. This resolver signals that with
        // TokenExpiredException, which carries the token.
        if (existingFilePath == null)
        {
            _logger.Error($"[ResolveTokenToTempFile] Invalid or expired token: {token}");
            throw new TokenExpiredException($"Invalid or expired token: {token}", token);
        }

        _logger.Debug($"[ResolveTokenToTempFile] Resolved token {token} to existing file: {existingFilePath}");

        // Return the existing file path directly - no temp files needed!
        return existingFilePath;
    }

    /// <summary>
    /// Resolves a content-based token to base64 without creating temporary files
    /// </summary>
    private async Task<(string Base64Data, string FileName)> ResolveTokenToBase64Async(string token)
    {
        if (_fileTokenService == null)
        {
            throw new InvalidOperationException("File token service not available for token resolution");
        }

        _logger.Debug($"[ResolveTokenToBase64] Resolving token: {token}");

        // Get file bytes and filename directly from cache token
        var fileInfo = await _fileTokenService.RetrieveFileBytesAsync(token);

        // A null result here is reported as an ArgumentException, unlike the path resolver above.
        if (fileInfo == null)
        {
            _logger.Error($"[ResolveTokenToBase64] Invalid or expired token: {token}");
            throw new ArgumentException($"Invalid or expired token: {token}");
        }

        var (fileBytes, fileName) = fileInfo.Value;
        _logger.Debug($"[ResolveTokenToBase64] Retrieved file data: fileName={fileName}, size={fileBytes.Length} bytes");
        _logger.Debug($"[ResolveTokenToBase64] First 20 bytes: [{string.Join(", ", fileBytes.Take(20))}]");
        // Skip(Math.Max(0, length - 20)) keeps the tail. For 100 bytes it skips 80 and logs the
        // last 20, and for a 5-byte file it skips 0 and logs all five.
        _logger.Debug($"[ResolveTokenToBase64] Last 20 bytes: [{string.Join(", ", fileBytes.Skip(Math.Max(0, fileBytes.Length - 20)))}]");

        // Validate it looks like a valid Office document (starts with PK for ZIP/DOCX)
        if (fileBytes.Length >= 2)
        {
            // The format check only affects the log line; non-ZIP content is still encoded and
            // returned.
            var isZipFormat = fileBytes[0] == 0x50 && fileBytes[1] == 0x4B; // "PK"
            _logger.Debug($"[ResolveTokenToBase64] File appears to be ZIP/DOCX format: {isZipFormat}");
        }

        // Encode as URL-safe base64 with 64. prefix
        var base64WithPrefix = UrlSafeBase64.EncodeWithPrefix(fileBytes);

        _logger.Debug($"[ResolveTokenToBase64] Converted to URL-safe base64, length: {base64WithPrefix.Length}");
        // Math.Min keeps Substring in range for encoded strings shorter than 50 characters.
        _logger.Debug($"[ResolveTokenToBase64] Base64 prefix: {base64WithPrefix.Substring(0, Math.Min(50, base64WithPrefix.Length))}");

        return (base64WithPrefix, fileName);
    }

    /// <summary>
    /// Upload file bytes and return session-scoped token
    /// Follows architectural pattern: Upload → Token → Use token → Cleanup automatically
    /// </summary>
    public async Task<FileUploadResult> UploadFileAsync(string fileName, byte[] fileData, string contentType)
    {
        // Every failure, including a missing token service, is logged and rethrown as
        // InvalidOperationException with a "File upload failed:" prefix.
        try
        {
            if (_fileTokenService == null)
            {
                throw new InvalidOperationException("File token service not available");
            }

            _logger.Debug($"Uploading file: {fileName}, size: {fileData.Length} bytes");
            
            // Create stream from byte array - disposed once the token service has stored it
            using var memoryStream = new MemoryStream(fileData);
            var token = await _fileTokenService.StoreFileAsync(memoryStream, fileName);
            
            // FileSize is the byte length of the input array, and FileType echoes the caller's
            // content type unchecked.
            return new FileUploadResult
            {
                Token = token,
                FileName = fileName,
                FileSize = fileData.Length,
                FileType = contentType
            };
        }
        catch (Exception ex)
        {
            _logger.Error($"File upload failed for {fileName}", ex);
            throw new InvalidOperationException($"File upload failed: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Upload text content and return protected token
    /// </summary>
    public async Task<FileUploadResult> UploadTextAsync(string fileName, string content)
    {
        try
        {
            if (_fileTokenService == null)
            {
                throw new InvalidOperationException("File token service not available");
            }

            _logger.Debug($"Uploading text content: {fileName}, length: {content.Length} chars");

            // The text is stored as UTF-8, so FileSize counts bytes, not characters. For example,
            // "é" is one char but two bytes.
            var contentBytes = System.Text.Encoding.UTF8.GetBytes(content);
            // Create stream from byte array - disposed once the token service has stored it
            using var memoryStream = new MemoryStream(contentBytes);
            var token = await _fileTokenService.StoreFileAsync(memoryStream, fileName);
            
            // FileType is fixed to "text/plain" whatever the file name's extension.
            return new FileUploadResult
            {
                Token = token,
                FileName = fileName,
                FileSize = contentBytes.Length,
                FileType = "text/plain"
            };
        }
        catch (Exception ex)
        {
            _logger.Error($"Text upload failed for {fileName}", ex);
            throw new InvalidOperationException($"Text upload failed: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Validates multiple URLs or token:// references to check if they are DMS files.
    /// This is an optimized batch operation that sends a single IPC request to the desktop app.
    /// </summary>
    /// <param name="urls">URLs or token:// references that the desktop app will resolve</param>
    /// <returns>Array of validation results preserving input order</returns>
    public async Task<DmsValidationResult[]> ValidateDmsBatchAsync(string[] urls)
    {
        // A null or empty input returns an empty array without contacting the desktop.
        if (urls == null || urls.Length == 0)
        {
            return Array.Empty<DmsValidationResult>();
        }

        try
        {
            // Build batch request JSON
            var batchQuery = new
            {
                IsDmsBatchQuery = true,
                Urls = urls
            };

            // The batch query travels as serialized JSON carrying an IsDmsBatchQuery flag, instead
            // of as a URL like the comparison request.
            string queryJson = JsonSerializer.Serialize(batchQuery);

            // Send to desktop
            string response = await Task.Run(() => SendQueryToDesktop(queryJson));

            // Parse response
            if (string.IsNullOrWhiteSpace(response))
            {
                // On empty response, return all as error
                return urls.Select(url => new DmsValidationResult
                {
                    Url = url,
                    Accessible = false,
                    Reason = DmsValidationFailureReason.Error,
                    Details = "No response from desktop app"
                }).ToArray();
            }

            // For an empty reply, an "ERR:" reply or any exception, every input URL gets an Error
            // result. The output then has one entry per input, in input order.
            if (response.StartsWith("ERR:", StringComparison.Ordinal))
            {
                var errorMessage = response.Substring(4).Trim();
                _logger.Error($"Batch DMS validation failed: {errorMessage}");

                // On error, return all as error
                return urls.Select(url => new DmsValidationResult
                {
                    Url = url,
                    Accessible = false,
                    Reason = DmsValidationFailureReason.Error,
                    Details = $"Validation error: {errorMessage}"
                }).ToArray();
            }

            // Handle CONTENT: prefix
            string jsonResponse = response;
            if (response.StartsWith("CONTENT:", StringComparison.Ordinal))
            {
                // Substring(8) removes the eight characters of "CONTENT:" before the JSON is
                // parsed.
                jsonResponse = response.Substring(8);
            }

            // Parse batch response
            var batchResponse = JsonSerializer.Deserialize<JsonElement>(jsonResponse);
            // A missing "Results" property, a missing field in any entry, or a non-boolean flag
            // throws; the catch below then turns the whole batch into error results.
            var resultsElement = batchResponse.GetProperty("Results");

            var results = new List<DmsValidationResult>();

            foreach (var resultElement in resultsElement.EnumerateArray())
            {
                var filePath = resultElement.GetProperty("FilePath").GetString() ?? "";
                var isDms = resultElement.GetProperty("IsDms").GetBoolean();
                var isTempFile = resultElement.GetProperty("IsTempFile").GetBoolean();
                var isTempFileByUrl = resultElement.GetProperty("IsTempFileByUrl").GetBoolean();
                var isTempFileByContent = resultElement.GetProperty("IsTempFileByContent").GetBoolean();

                // On success, count and order follow the desktop's Results array, and Url is the
                // FilePath it reports, not the input string. Accessible simply mirrors IsDms, so
                // any non-DMS entry gets NotDms.
                results.Add(new DmsValidationResult
                {
                    Url = filePath,
                    Accessible = isDms,
                    Reason = isDms ? DmsValidationFailureReason.Ok : DmsValidationFailureReason.NotDms,
                    Details = isDms ? "URL is accessible" : "Not a DMS file",
                    IsTempFile = isTempFile,
                    IsTempFileByUrl = isTempFileByUrl,
                    IsTempFileByContent = isTempFileByContent
                });
            }

            return results.ToArray();
        }
        catch (Exception ex)
        {
            _logger.Error($"Batch DMS validation failed: {ex.Message}", ex);

            // On exception, return all as error
            return urls.Select(url => new DmsValidationResult
            {
                Url = url,
                Accessible = false,
                Reason = DmsValidationFailureReason.Error,
                Details = $"Batch validation failed: {ex.Message}"
            }).ToArray();
        }
    }
}

/// <summary>
/// Extension methods for DmsValidationFailureReason to convert to API-friendly strings.
/// </summary>
public static class DmsValidationFailureReasonExtensions
{
    /// <summary>
    /// Converts the reason to API-friendly lowercase underscore format.
    /// </summary>
    public static string ToApiString(this DmsValidationFailureReason reason)
    {
        // The four named reasons map to fixed lowercase strings. Any other value falls back to its
        // enum name lower-cased with no underscores added, and an undefined numeric value such as
        // 99 becomes "99".
        return reason switch
        {
            DmsValidationFailureReason.Ok => "ok",
            DmsValidationFailureReason.NotDms => "not_dms",
            DmsValidationFailureReason.Unknown => "unknown",
            DmsValidationFailureReason.Error => "error",
            _ => reason.ToString().ToLowerInvariant()
        };
    }
}
