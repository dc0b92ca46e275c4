using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Mvc;
using Lornetec.HttpListener.CompareTool.Models;
using Lornetec.HttpListener.CompareTool.Services;
using Lornetec.CompareTool.Ipc.NamedPipe;

namespace Lornetec.HttpListener.CompareTool.Controllers.V2
{
    [Route("v2/external-select")]
    [ApiController]
    public class ExternalSelectController : ControllerBase
    {
        /// <summary>
        /// Static, so one logger is shared by every controller instance.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ExternalSelectController));
        private readonly IFileTokenService _fileTokenService;
        /// <summary>
        /// Built in the constructor, so each controller instance gets its own pipe client.
        /// </summary>
        private readonly NamedPipeClient _pipeClient;

        public ExternalSelectController(IFileTokenService fileTokenService, IPipeNameProvider pipeNameProvider)
        {
            _fileTokenService = fileTokenService ?? throw new ArgumentNullException(nameof(fileTokenService));
            // The null check runs inside the argument list, so a missing provider throws before
            // any NamedPipeClient is constructed.
            _pipeClient = new NamedPipeClient(pipeNameProvider ?? throw new ArgumentNullException(nameof(pipeNameProvider)), NamedPipeServerConstants.Instance);
        }

        [HttpPost("")]
        public async Task<IActionResult> ExternalSelect([FromBody] ExternalSelectRequest request)
        {
            // The only case that returns a non-200 status; missing or unresolvable files are
            // reported through the response body instead.
            if (request == null)
            {
                Logger.Warn("External select request was null");
                return BadRequest("Request body is required");
            }

            Logger.Info($"External select request from source: {request.Source ?? "unknown"}");
            Logger.Debug($"External select - Older: {request.Older}, Newer: {request.Newer}, Documents: {request.Documents?.Length ?? 0}, BringToFront: {request.BringToFront}, AutoRun: {request.AutoRun}");

            try
            {
                // Support both old and new formats
                if (request.Documents != null && request.Documents.Length > 0)
                {
                    // New format: process documents array
                    Logger.Info($"Processing {request.Documents.Length} documents from array");
                    // Kept in request order because the response reports the first two entries as
                    // the older and newer files.
                    var documentPaths = new List<(string path, string filename, bool isBase64)>();

                    foreach (var doc in request.Documents)
                    {
                        // Entries are resolved one at a time; the first failure returns
                        // immediately, so nothing is sent to the desktop when any entry cannot be
                        // resolved.
                        var (success, pathOrBase64, filename, isBase64) = await ResolveTokenOrPathAsync(doc);
                        if (!success)
                        {
                            Logger.Error($"Failed to resolve document: {doc}");
                            return Ok(new ExternalSelectResponse
                            {
                                Success = false,
                                Message = $"Failed to resolve document: {doc}"
                            });
                        }
                        // For base64 entries the path slot holds the encoded data, not a file
                        // path.
                        documentPaths.Add((pathOrBase64, filename, isBase64));
                        Logger.Info($"Resolved document: {(isBase64 ? "base64 data for " + filename : pathOrBase64)}");
                    }

                    // A missing AutoRun is treated as false.
                    var ipcMessage = BuildDocumentsIpcMessage(documentPaths, bringToFront: request.BringToFront, autoRun: request.AutoRun ?? false, source: request.Source);

                    // Create truncated version for logging
                    var truncatedMessage = ipcMessage.Length > 260 
                        ? ipcMessage.Substring(0, 197) + "..." + ipcMessage.Substring(ipcMessage.Length - 60)
                        : ipcMessage;
                    // A message longer than 260 characters is logged as its first 197 characters,
                    // "...", and its last 60, for exactly 260; for example, a 5,000-character
                    // base64 payload logs as 260 characters.
                    Logger.Info($"Sending IPC message: {truncatedMessage}");
                    // Pipe failures come back as InvalidOperationException and are turned into a
                    // failure response by the outer catch.
                    var response = SendIpcMessage(ipcMessage);
                    
                    // For example, the reply "ERR:busy" throws with "Desktop error: busy", and the
                    // client receives the message "Internal error: Desktop error: busy".
                    if (response.StartsWith("ERR:", StringComparison.Ordinal))
                    {
                        var error = response.Substring("ERR:".Length);
                        Logger.Error($"Desktop returned error: {error}");
                        throw new InvalidOperationException($"Desktop error: {error}");
                    }
                    
                    Logger.Debug($"Desktop response: {response}");

                    // Base64 entries are reported by filename and path entries by path; entries
                    // past the second are sent to the desktop but not reported.
                    var result = new ExternalSelectResponse
                    {
                        Success = true,
                        Loaded = new LoadedFiles
                        {
                            OlderFile = documentPaths.Count > 0 ? (documentPaths[0].isBase64 ? documentPaths[0].filename : documentPaths[0].path) : null,
                            NewerFile = documentPaths.Count > 1 ? (documentPaths[1].isBase64 ? documentPaths[1].filename : documentPaths[1].path) : null
                        }
                    };

                    Logger.Info("External select completed successfully");
                    return Ok(result);
                }
                else if (!string.IsNullOrEmpty(request.Older) || !string.IsNullOrEmpty(request.Newer))
                {
                    // Legacy format: process older/newer
                    string? olderPath = null;
                    // After resolution, olderPath holds either the path or the encoded data,
                    // olderBase64 holds the filename the resolver returned, and olderIsToken
                    // records which of the two olderPath holds.
                    string? olderBase64 = null;
                    bool olderIsToken = false;
                    string? newerPath = null;
                    string? newerBase64 = null;
                    bool newerIsToken = false;

                    // Each side is optional, so a request naming only one side still reaches the
                    // desktop.
                    if (!string.IsNullOrEmpty(request.Older))
                    {
                        var (success, pathOrBase64, filename, isBase64) = await ResolveTokenOrPathAsync(request.Older);
                        if (!success)
                        {
                            Logger.Error($"Failed to resolve older token/path: {request.Older}");
                            return Ok(new ExternalSelectResponse
                            {
                                Success = false,
                                Message = $"Failed to resolve older file: {request.Older}"
                            });
                        }
                        olderPath = pathOrBase64;
                        olderBase64 = filename;
                        olderIsToken = isBase64;
                        Logger.Info($"Resolved older: {(isBase64 ? "base64 data for " + filename : pathOrBase64)}");
                    }

                    if (!string.IsNullOrEmpty(request.Newer))
                    {
                        var (success, pathOrBase64, filename, isBase64) = await ResolveTokenOrPathAsync(request.Newer);
                        if (!success)
                        {
                            Logger.Error($"Failed to resolve newer token/path: {request.Newer}");
                            return Ok(new ExternalSelectResponse
                            {
                                Success = false,
                                Message = $"Failed to resolve newer file: {request.Newer}"
                            });
                        }
                        newerPath = pathOrBase64;
                        newerBase64 = filename;
                        newerIsToken = isBase64;
                        Logger.Info($"Resolved newer: {(isBase64 ? "base64 data for " + filename : pathOrBase64)}");
                    }

                    // Build IPC command
                    var ipcMessage = BuildIpcMessage(olderPath, olderBase64, olderIsToken, newerPath, newerBase64, newerIsToken, bringToFront: request.BringToFront, autoRun: request.AutoRun ?? false, source: request.Source, target: request.Target);
                    
                    // Create truncated version for logging
                    var truncatedMessage = ipcMessage.Length > 260 
                        ? ipcMessage.Substring(0, 197) + "..." + ipcMessage.Substring(ipcMessage.Length - 60)
                        : ipcMessage;
                    Logger.Info($"Sending IPC message: {truncatedMessage}");
                    var response = SendIpcMessage(ipcMessage);
                    
                    if (response.StartsWith("ERR:", StringComparison.Ordinal))
                    {
                        var error = response.Substring("ERR:".Length);
                        Logger.Error($"Desktop returned error: {error}");
                        throw new InvalidOperationException($"Desktop error: {error}");
                    }
                    
                    Logger.Debug($"Desktop response: {response}");

                    // A side that was not supplied is reported as null.
                    var result = new ExternalSelectResponse
                    {
                        Success = true,
                        Loaded = new LoadedFiles
                        {
                            OlderFile = olderIsToken ? olderBase64 : olderPath,
                            NewerFile = newerIsToken ? newerBase64 : newerPath
                        }
                    };

                    Logger.Info("External select completed successfully");
                    return Ok(result);
                }
                else
                {
                    // Reached only when Documents is null or empty and both Older and Newer are
                    // null or empty.
                    Logger.Warn("External select request missing both older and newer");
                    return Ok(new ExternalSelectResponse
                    {
                        Success = false,
                        Message = "At least one side (older or newer) must be provided"
                    });
                }
            }
            catch (Exception ex)
            {
                // Catches resolver, pipe and desktop errors alike and returns them as a 200
                // failure response that carries the exception message.
                Logger.Error($"External select failed: {ex.Message}", ex);
                return Ok(new ExternalSelectResponse
                {
                    Success = false,
                    Message = $"Internal error: {ex.Message}"
                });
            }
        }

        /// <summary>
        /// Resolves a token or direct path to either an actual file path or base64 data.
        /// Returns isBase64=true to indicate the first return value is base64 data, not a path.
        /// </summary>
        private async Task<(bool success, string? pathOrBase64, string? filename, bool isBase64)> ResolveTokenOrPathAsync(string tokenOrPath)
        {
            // Document array entries are not pre-checked, so a null or empty entry fails here.
            if (string.IsNullOrEmpty(tokenOrPath))
                return (false, null, null, false);

            // Check if it's a token (starts with token:)
            if (tokenOrPath.StartsWith("token:", StringComparison.OrdinalIgnoreCase))
            {
                // The prefix match ignores case, so "TOKEN:abc" yields the token "abc".
                var token = tokenOrPath.Substring("token:".Length);
                Logger.Debug($"Resolving token to base64: {token}");

                try
                {
                    // A null result means the service had nothing for the token and is reported as
                    // a failure, not an exception.
                    var fileData = await _fileTokenService.RetrieveFileBytesAsync(token);
                    if (fileData == null)
                    {
                        Logger.Warn($"Token {token} resolved to null");
                        return (false, null, null, false);
                    }

                    // Unwraps the nullable tuple into the raw bytes and the stored filename.
                    var (bytes, filename) = fileData.Value;
                    
                    // Encode as URL-safe base64 with prefix
                    var encoded = Lornetec.Utilities.NetStandard.Base64.UrlSafeBase64.EncodeWithPrefix(bytes);
                    
                    // Logs sizes only, never the encoded content.
                    Logger.Debug($"Resolved token to URL-safe base64: {filename} ({bytes.Length} bytes → {encoded.Length} chars)");
                    // Return the encoded base64 data directly, not as a file path
                    return (true, encoded, filename, true);
                }
                catch (Exception ex)
                {
                    Logger.Error($"Failed to resolve token {token}: {ex.Message}", ex);
                    return (false, null, null, false);
                }
            }

            // Otherwise, treat as direct path
            Logger.Debug($"Using direct path: {tokenOrPath}");
            // The value is passed through unchanged with no filename, and nothing here checks that
            // the file exists.
            return (true, tokenOrPath, null, false);
        }

        /// <summary>
        /// Parameters are written in a fixed order: source, target, the older side, the newer side,
        /// then exactly one of run=true or launch=false.
        /// </summary>
        private static string BuildIpcMessage(string? olderPath, string? olderBase64, bool olderIsToken, string? newerPath, string? newerBase64, bool newerIsToken, bool bringToFront, bool autoRun, string? source, string? target)
        {
            var parts = new List<string>();

            if (!string.IsNullOrEmpty(source))
                parts.Add($"source={Uri.EscapeDataString(source)}");
            if (!string.IsNullOrEmpty(target))
                parts.Add($"target={Uri.EscapeDataString(target)}");
            
            if (!string.IsNullOrEmpty(olderPath))
            {
                if (olderIsToken)
                {
                    // The encoded data is inserted as-is, while names and paths are escaped with
                    // Uri.EscapeDataString.
                    parts.Add($"olddata={olderPath}");
                    parts.Add($"oldname={Uri.EscapeDataString(olderBase64)}");
                }
                else
                {
                    parts.Add($"old={Uri.EscapeDataString(olderPath)}");
                }
            }

            if (!string.IsNullOrEmpty(newerPath))
            {
                if (newerIsToken)
                {
                    parts.Add($"newdata={newerPath}");
                    parts.Add($"newname={Uri.EscapeDataString(newerBase64)}");
                }
                else
                {
                    parts.Add($"new={Uri.EscapeDataString(newerPath)}");
                }
            }
            
            // Auto-run needs both sides; with autoRun set and only the older side present, the
            // message ends with launch=false.
            if (autoRun && !string.IsNullOrEmpty(olderPath) && !string.IsNullOrEmpty(newerPath))
                parts.Add("run=true");
            else
                parts.Add("launch=false");

            var queryString = string.Join("&", parts);
            return $"lornetec://compare?{queryString}";
        }

        /// <summary>
        /// Repeats the files or filedata/filename keys once per document, in list order; unlike the
        /// older/newer builder, it writes no target.
        /// </summary>
        private static string BuildDocumentsIpcMessage(List<(string path, string filename, bool isBase64)> documents, bool bringToFront, bool autoRun, string? source)
        {
            var parts = new List<string>();

            if (!string.IsNullOrEmpty(source))
                parts.Add($"source={Uri.EscapeDataString(source)}");

            foreach (var doc in documents)
            {
                if (doc.isBase64)
                {
                    parts.Add($"filedata={doc.path}");
                    // Each filename directly follows its filedata, so the two pair up by position.
                    parts.Add($"filename={Uri.EscapeDataString(doc.filename)}");
                }
                else
                {
                    parts.Add($"files={Uri.EscapeDataString(doc.path)}");
                }
            }

            // Unlike the older/newer builder, run=true is added whenever autoRun is set, however
            // many documents there are.
            if (autoRun)
                parts.Add("run=true");
            else
                parts.Add("launch=false");

            var queryString = string.Join("&", parts);
            return $"lornetec://compare?{queryString}";
        }

        private string SendIpcMessage(string message)
        {
            try
            {
                // Returns the desktop's reply string, which the caller checks for an "ERR:"
                // prefix.
                return _pipeClient.PushMessage(message);
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to send IPC message: {ex.Message}", ex);
                // Wraps any pipe failure with the original kept as the inner exception, so callers
                // deal with one exception type.
                throw new InvalidOperationException($"Failed to communicate with desktop: {ex.Message}", ex);
            }
        }
    }
}
