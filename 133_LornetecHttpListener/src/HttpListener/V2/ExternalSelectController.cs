using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Cors;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.Models;
using Lornetec.HttpListener.Services;
using log4net;
using Lornetec.Utilities.NetStandard.Base64;
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace Lornetec.HttpListener.HttpListener.V2
{
    /// <summary>
    /// Controller for handling external select operations via HTTP IPC
    /// Bridges HTTP requests to the existing named pipe IPC mechanism
    /// </summary>
    [RoutePrefix("v2/external-select")]
    public class ExternalSelectController : ApiController
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
        private readonly IFileTokenService _fileTokenService;
        private readonly NamedPipeClient _ipcClient;

        public ExternalSelectController(
            IFileTokenService fileTokenService,
            IPipeNameProvider pipeNameProvider)
        {
            // Both dependencies are required, so a null fails at construction rather than on the
            // first request.
            _fileTokenService = fileTokenService ?? throw new ArgumentNullException(nameof(fileTokenService));
            // Each controller instance gets its own pipe client.
            _ipcClient = new NamedPipeClient(pipeNameProvider ?? throw new ArgumentNullException(nameof(pipeNameProvider)));
        }

        /// <summary>
        /// Handle external select request by forwarding to desktop instance via IPC
        /// </summary>
        [Route("")]
        [HttpPost]
        public async Task<IHttpActionResult> ExternalSelect([FromBody] ExternalSelectRequest request)
        {
            // A missing body is the only case answered with a 400. Every later failure returns 200
            // with Success=false.
            if (request == null)
            {
                Logger.Warn("External select request was null");
                return BadRequest("Request body is required");
            }

            Logger.Info($"External select request from source: {request.Source ?? "unknown"}");
            Logger.Debug($"External select - Older: {request.Older}, Newer: {request.Newer}, BringToFront: {request.BringToFront}, AutoRun: {request.AutoRun}");

            try
            {
                // The request is rejected only when both sides are empty. A single side is enough
                // to open the app.
                if (string.IsNullOrEmpty(request.Older) && string.IsNullOrEmpty(request.Newer))
                {
                    Logger.Warn("External select request missing both older and newer");
                    return Ok(new ExternalSelectResponse
                    {
                        Success = false,
                        Message = "At least one side (older or newer) must be provided"
                    });
                }

                // Resolve token or path to actual file path with base64
                string olderPathOrData = null;
                string olderFileName = null; // For base64: the file name sent alongside the data
                bool olderIsBase64 = false;
                string newerPathOrData = null;
                string newerFileName = null;
                bool newerIsBase64 = false;

                if (!string.IsNullOrEmpty(request.Older))
                {
                    // Resolve token to base64 directly (no file path needed for base64 mode)
                    var (resolved, dataOrPath, fileName, isBase64) = await ResolveTokenOrPathToBase64Async(request.Older);
                    // If the older side fails to resolve, nothing is sent to the desktop and the
                    // newer side is never attempted.
                    if (!resolved)
                    {
                        Logger.Error($"Failed to resolve older token/path: {request.Older}");
                        return Ok(new ExternalSelectResponse
                        {
                            Success = false,
                            Message = $"Failed to resolve older file: {request.Older}"
                        });
                    }
                    olderPathOrData = dataOrPath;
                    olderFileName = fileName;
                    olderIsBase64 = isBase64;
                    // Base64 sides are logged by file name only, keeping the payload out of the
                    // log.
                    Logger.Info($"Resolved older: {(isBase64 ? $"base64 data for {fileName}" : dataOrPath)}");
                }

                if (!string.IsNullOrEmpty(request.Newer))
                {
                    // Resolve token to base64 directly
                    var (resolved, dataOrPath, fileName, isBase64) = await ResolveTokenOrPathToBase64Async(request.Newer);
                    if (!resolved)
                    {
                        Logger.Error($"Failed to resolve newer token/path: {request.Newer}");
                        return Ok(new ExternalSelectResponse
                        {
                            Success = false,
                            Message = $"Failed to resolve newer file: {request.Newer}"
                        });
                    }
                    newerPathOrData = dataOrPath;
                    newerFileName = fileName;
                    newerIsBase64 = isBase64;
                    Logger.Info($"Resolved newer: {(isBase64 ? $"base64 data for {fileName}" : dataOrPath)}");
                }

                // Build compare URL protocol message
                // Format: lornetec://compare?old=path&new=path&run=true
                // Or with base64: lornetec://compare?olddata=data&oldname=name&newdata=data&newname=name&run=true
                // Otherwise launch=false is appended instead of run=true
                var compareUrl = BuildCompareUrl(
                    olderPathOrData, olderFileName, olderIsBase64,
                    newerPathOrData, newerFileName, newerIsBase64,
                    request.BringToFront,
                    request.AutoRun ?? false,
                    request.Source);

                // Long URLs are logged as the first 197 chars + "..." + the last 60, which is 260
                // chars in total. This keeps large base64 payloads from being written in full.
                var displayUrl = compareUrl.Length > 260
                    ? compareUrl.Substring(0, 197) + "..." + compareUrl.Substring(compareUrl.Length - 60)
                    : compareUrl;
                Logger.Info($"Sending IPC message: {displayUrl}");

                // Send to desktop instance via existing IPC mechanism
                var response = SendIpcMessage(compareUrl);

                // Check if the response indicates an error
                if (response.StartsWith("ERR:", StringComparison.Ordinal))
                {
                    // The "ERR:" prefix is stripped and the rest is rethrown. The catch below
                    // turns it into 200 with Success=false and the message "Internal error:
                    // Desktop error: ...".
                    var errorMsg = response.Substring("ERR:".Length);
                    Logger.Error($"Desktop returned error: {errorMsg}");
                    throw new InvalidOperationException($"Desktop error: {errorMsg}");
                }

                Logger.Debug($"Desktop response: {response}");

                // Loaded reports the file name for base64 sides and the path for path sides. A
                // side that was not supplied stays null.
                var result = new ExternalSelectResponse
                {
                    Success = true,
                    Loaded = new LoadedFiles
                    {
                        OlderFile = olderIsBase64 ? olderFileName : olderPathOrData,
                        NewerFile = newerIsBase64 ? newerFileName : newerPathOrData
                    }
                };

                Logger.Info("External select completed successfully");
                return Ok(result);
            }
            catch (Exception ex)
            {
                // Every failure inside the try, including IPC and desktop errors, is returned as
                // 200 with Success=false. The exception message is passed on to the caller.
                Logger.Error($"External select failed: {ex.Message}", ex);
                return Ok(new ExternalSelectResponse
                {
                    Success = false,
                    Message = $"Internal error: {ex.Message}"
                });
            }
        }

        /// <summary>
        /// Resolve token or direct path to either a file path or base64 data
        /// Returns: (success, pathOrData, fileName, isBase64)
        /// - If isBase64=true: data is base64, fileName is the filename
        /// - If isBase64=false: data is the file path and fileName is null
        /// </summary>
        private async Task<(bool success, string pathOrData, string fileName, bool isBase64)> ResolveTokenOrPathToBase64Async(string tokenOrPath)
        {
            // Null or empty input counts as unresolved.
            if (string.IsNullOrEmpty(tokenOrPath))
                return (false, null, null, false);

            // Check if it's a token (starts with "token:")
            if (tokenOrPath.StartsWith("token:", StringComparison.OrdinalIgnoreCase))
            {
                // The prefix match ignores case, so "TOKEN:abc" and "token:abc" both work.
                // Dropping the six prefix characters leaves "abc" as the token.
                var actualToken = tokenOrPath.Substring("token:".Length);
                Logger.Debug($"Resolving token to base64: {actualToken}");

                try
                {
                    // Resolve token to base64 immediately
                    var fileData = await _fileTokenService.RetrieveFileBytesAsync(actualToken);
                    // A null result from the token service is treated as an unresolved token, not
                    // an error.
                    if (fileData == null)
                    {
                        Logger.Warn($"Token {actualToken} resolved to null");
                        return (false, null, null, false);
                    }

                    var (bytes, fileName) = fileData.Value;

                    // Encode to URL-safe base64 for cross-platform compatibility
                    var base64 = UrlSafeBase64.EncodeWithPrefix(bytes);
                    // The log records the byte count against the encoded length, never the data
                    // itself.
                    Logger.Debug($"Resolved token to URL-safe base64: {fileName} ({bytes.Length} bytes → {base64.Length} chars)");
                    return (true, base64, fileName, true);
                }
                catch (Exception ex)
                {
                    // Token service exceptions are absorbed into an unresolved result. The caller
                    // then reports the original input in its message.
                    Logger.Error($"Failed to resolve token {actualToken}: {ex.Message}", ex);
                    return (false, null, null, false);
                }
            }

            // Direct path - use as-is
            Logger.Debug($"Using direct path: {tokenOrPath}");
            // Input without the token prefix passes through unchanged as a path. No existence
            // check is made here.
            return (true, tokenOrPath, null, false);
        }

        /// <summary>
        /// Build compare URL with proper parameter handling
        /// Supports both path-based and data-based (base64) modes
        /// </summary>
        private static string BuildCompareUrl(
            string olderPathOrData, string olderFileName, bool olderIsBase64,
            string newerPathOrData, string newerFileName, bool newerIsBase64,
            bool bringToFront, bool autoRun, string source)
        {
            // Parameter order is fixed: source first, then the older side, then the newer side,
            // and last either run=true or launch=false.
            var parameters = new List<string>();

            // Add source first if provided
            if (!string.IsNullOrEmpty(source))
            {
                parameters.Add($"source={Uri.EscapeDataString(source)}");
            }

                if (!string.IsNullOrEmpty(olderPathOrData))
                {
                    // Base64 data is added as-is, while file names and paths go through
                    // EscapeDataString. This keeps characters like spaces, & and # from breaking
                    // the query string.
                    if (olderIsBase64)
                    {
                        // Data mode: URL-safe base64 is passed without further escaping
                        parameters.Add($"olddata={olderPathOrData}");
                        parameters.Add($"oldname={Uri.EscapeDataString(olderFileName)}");
                    }
                    else
                    {
                        // Traditional file path mode
                        parameters.Add($"old={Uri.EscapeDataString(olderPathOrData)}");
                    }
                }

                if (!string.IsNullOrEmpty(newerPathOrData))
                {
                    if (newerIsBase64)
                    {
                        // Data mode: URL-safe base64 is passed without further escaping
                        parameters.Add($"newdata={newerPathOrData}");
                        parameters.Add($"newname={Uri.EscapeDataString(newerFileName)}");
                    }
                    else
                    {
                        // Traditional file path mode
                        parameters.Add($"new={Uri.EscapeDataString(newerPathOrData)}");
                    }
                }

                // Auto-run only when requested and both sides are present;
                // otherwise launch the app without running the comparison (launch=false)
                if (autoRun && !string.IsNullOrEmpty(olderPathOrData) && !string.IsNullOrEmpty(newerPathOrData))
                {
                    // run=true is added only when AutoRun is set and both sides are non-empty. For
                    // example, AutoRun with only the older side yields launch=false.
                    parameters.Add("run=true");
                }
                else
                {
                    parameters.Add("launch=false");
                }

            var queryString = string.Join("&", parameters);
            return $"lornetec://compare?{queryString}";
        }

        /// <summary>
        /// Send IPC message to desktop instance using existing named pipe mechanism
        /// </summary>
        private string SendIpcMessage(string message)
        {
            try
            {
                // The desktop's reply string is returned as-is. The caller checks it for the
                // "ERR:" prefix.
                return _ipcClient.PushMessage(message);
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to send IPC message: {ex.Message}", ex);
                // The original exception is kept as the inner exception. Its message reaches the
                // HTTP client through the caller's catch.
                throw new InvalidOperationException($"Failed to communicate with desktop: {ex.Message}", ex);
            }
        }
    }
}
