using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Autofac;
using Lornetec.HttpListener.CompareTool.Exceptions;
using Lornetec.HttpListener.CompareTool.Util;
using Lornetec.HttpListener.CompareTool.Utils;
using Lornetec.Settings;
using Lornetec.Utilities.NetStandard.Base64;
using Lornetec.Utilities.NetStandard.Factories;
using Lornetec.Utilities.NetStandard.Json;
using log4net;

namespace Lornetec.HttpListener.CompareTool.Services.V2 {
    internal class ComparisonUrlBuilder {
        private readonly IFileTokenService _fileTokenService;
        private readonly Func<Task<List<Models.OpenFileInfo>>> _getOpenFilesAsync;
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        public ComparisonUrlBuilder(IFileTokenService fileTokenService, Func<Task<List<Models.OpenFileInfo>>> getOpenFilesAsync) {
            _fileTokenService = fileTokenService;
            _getOpenFilesAsync = getOpenFilesAsync;
        }

        /// <summary>
        /// Resolves a file token to base64 and filename by retrieving from server.
        /// </summary>
        /// <param name="token">The file token</param>
        /// <returns>Tuple of (base64Data, fileName)</returns>
        /// <exception cref="TokenExpiredException">Thrown when token is invalid or expired</exception>
        private async Task<(string Base64, string FileName)> ResolveTokenToBase64Async(string token)
        {
            // Only token resolution needs the service. Path-only and open-document requests still
            // work when it is null.
            if (_fileTokenService == null)
            {
                throw new InvalidOperationException("File token service not available for token resolution");
            }

            Logger.Debug($"[ResolveTokenToBase64] Resolving token: {token}");

            // Retrieve file bytes and filename from server
            var fileData = await _fileTokenService.RetrieveFileBytesAsync(token);
            // A null result means the token is unknown or expired. That case is reported as
            // TokenExpiredException, not as a general failure.
            if (fileData == null)
            {
                Logger.Error($"[ResolveTokenToBase64] Invalid or expired token: {token}");
                throw new TokenExpiredException($"Invalid or expired token: {token}", token);
            }

            var (fileBytes, fileName) = fileData.Value;
            Logger.Debug($"[ResolveTokenToBase64] Retrieved file data: fileName={fileName}, size={fileBytes.Length} bytes");

            // Convert to URL-safe base64 with prefix
            string base64Data = UrlSafeBase64.EncodeWithPrefix(fileBytes);
            Logger.Debug($"[ResolveTokenToBase64] Converted to URL-safe base64, length: {base64Data.Length}");

            return (base64Data, fileName);
        }

        /// <summary>
        /// Normalizes the UseOcr value to a string.
        /// Handles: boolean, string, and JsonElement (true/false/string).
        /// </summary>
        private static string NormalizeUseOcr(object useOcr) {
            // Any value that is not a bool, a string, or a JSON true/false/string gives null, and
            // the caller then leaves out the ocr parameter. For example, a JSON number 1 produces
            // no ocr.
            switch (useOcr)
            {
                case bool b:
                    return b ? "Yes" : "No";
                case string s:
                    // Strings are passed through unchanged, so values other than "Yes"/"No" reach
                    // the app as given.
                    return s;
                case JsonElement element:
                    if (element.ValueKind == JsonValueKind.True)
                        return "Yes";
                    if (element.ValueKind == JsonValueKind.False)
                        return "No";
                    if (element.ValueKind == JsonValueKind.String)
                        return element.GetString();
                    break;
            }
            return null;
        }


        /// <summary>
        /// Builds a Lornetec URL from a CompareRequest
        /// </summary>
        internal async Task<string> BuildLornetecUrl(CompareRequest request, bool backgroundMode = false) {
            var urlBuilder = new List<string>();

            // Add common parameters (shared across all modes)
            // Source (for telemetry) - only add if not empty
            if (!string.IsNullOrEmpty(request.Source)) {
                urlBuilder.Add($"source={Uri.EscapeDataString(request.Source)}");
            }

            // Background mode - comparison runs in background without launching GUI
            if (backgroundMode) {
                urlBuilder.Add("background_mode=true");
            }

            // Run flag
            urlBuilder.Add($"run={request.Run.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture)}");

            // Profile (one-click option)
            if (!string.IsNullOrEmpty(request.Profile)) {
                urlBuilder.Add($"profile={Uri.EscapeDataString(request.Profile)}");
            }

            // ComparisonType (applies to UI and one-click mode)
            if (!string.IsNullOrEmpty(request.ComparisonType)) {
                urlBuilder.Add($"comparisonType={Uri.EscapeDataString(request.ComparisonType)}");
            }

            // Nullable flags are sent only when the request sets them, so an unset value stays
            // distinct from an explicit false.
            if (request.HideChanges.HasValue) {
                urlBuilder.Add($"hideChanges={request.HideChanges.Value.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture)}");
            }

            // UseOcr (applies to UI and one-click mode)
            if (request.UseOcr != null) {
                string ocrValue = NormalizeUseOcr(request.UseOcr);
                if (!string.IsNullOrEmpty(ocrValue)) {
                    urlBuilder.Add($"ocr={Uri.EscapeDataString(ocrValue)}");
                }
            }

            if (request.PreviewText.HasValue) {
                urlBuilder.Add($"previewText={request.PreviewText.Value.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture)}");
            }

            // Check for oneclick mode
            if (request.OneClick == true) {
                // One-click returns before any file input is read, so tokens, paths, sides and
                // open documents in the same request are ignored.
                var queryString = string.Join("&", urlBuilder);
                return $"lornetec://oneclick?{queryString}";
            }

            // Check for compare open docs mode (all open documents)
            if (request.CompareOpenDocs == true) {
                var docs = await _getOpenFilesAsync();
                // An empty list is rejected because a compare link with no files is useless. A
                // non-empty list is passed through whatever its length.
                if (docs.Count == 0) {
                    throw new ArgumentException("No open documents found. Word add-ins must register their open files first.");
                }
                
                // Add all open documents as files= parameters (same as normal comparison)
                foreach (var doc in docs) {
                    // Open documents use the same repeated files= parameter as explicit paths, so
                    // the app handles both the same way.
                    urlBuilder.Add($"files={Uri.EscapeDataString(doc.FilePath)}");
                }
                var bothDocsQueryString = string.Join("&", urlBuilder);
                return $"lornetec://compare?{bothDocsQueryString}";
            }

            // Check for compareversions mode
            if (request.CompareVersions != null) {
                urlBuilder.Add($"file={Uri.EscapeDataString(request.CompareVersions.File)}");
                urlBuilder.Add($"mode={Uri.EscapeDataString(request.CompareVersions.Mode)}");
                var queryString = string.Join("&", urlBuilder);
                return $"lornetec://compareversions?{queryString}";
            }

            // General compare flow
            bool olderSideHasInput = request.OlderSide.HasInput;
            bool newerSideHasInput = request.NewerSide.HasInput;

            // A request counts as empty only when both sides and both arrays are empty. Tokens win
            // over paths, and paths win over side inputs, so lower-priority inputs are dropped
            // without notice.
            if (!olderSideHasInput && !newerSideHasInput && (request.Tokens == null || request.Tokens.Length == 0) && (request.Paths == null || request.Paths.Length == 0)) {
                throw new ArgumentException("No valid comparison input provided. Must specify tokens, paths, or one-click options.");
            }

            // Handle tokens by converting to filedata + filename format
            // Tokens reference files stored on the server - convert to base64
            if (request.Tokens != null && request.Tokens.Length > 0) {
                var expiredTokens = new List<string>();
                var resolvedFiles = new List<(string Base64, string FileName)>();

                // Resolve all tokens
                for (int i = 0; i < request.Tokens.Length; i++) {
                    try {
                        var resolved = await ResolveTokenToBase64Async(request.Tokens[i]);
                        resolvedFiles.Add(resolved);
                    } catch (TokenExpiredException ex) {
                        // Only TokenExpiredException is collected here. Any other failure, such as
                        // the service being absent, stops the whole build right away.
                        expiredTokens.AddRange(ex.ExpiredTokens);
                    }
                }

                // If any tokens were expired, throw combined exception
                if (expiredTokens.Count > 0) {
                    throw new TokenExpiredException(
                        $"Token(s) have expired and need to be refreshed: {string.Join(", ", expiredTokens)}",
                        expiredTokens
                    );
                }

                // Add all resolved files
                foreach (var file in resolvedFiles) {
                    // The base64 value is not escaped again because it is already URL-safe. Each
                    // filedata is followed by its own filename, so the two lists stay paired in
                    // token order.
                    urlBuilder.Add($"filedata={file.Base64}");
                    urlBuilder.Add($"filename={Uri.EscapeDataString(file.FileName)}");
                }
            } else if (request.Paths != null && request.Paths.Length > 0) {
                // Pass all paths as files= parameters
                foreach (string path in request.Paths) {
                    urlBuilder.Add($"files={Uri.EscapeDataString(path)}");
                }
            } else {
                // The old side is always added before the new side. Either side may add nothing at
                // all if it has no token or path.
                await AddSideParamAsync(urlBuilder, "old", request.OlderSide);
                await AddSideParamAsync(urlBuilder, "new", request.NewerSide);
            }

            var regularQueryString = string.Join("&", urlBuilder);
            return $"lornetec://compare?{regularQueryString}";
        }

        /// <summary>
        /// Adds the parameters for one side of a comparison (token/path AND optional password AND optional selection)
        /// </summary>
        /// <param name="queryParams">Query parameter list to append parameters to</param>
        /// <param name="prefix">Side prefix: "old" or "new" - used to construct parameter names (e.g., olddata, oldname)</param>
        /// <param name="side">Side input with Token, Path, Password, and/or Selection</param>
        private async Task AddSideParamAsync(List<string> queryParams, string prefix, ComparisonSideInput side) {
            // Parameter names are built with the prefix
            // e.g. prefix = "old": old=, olddata=, oldname=, oldpassword=, oldselection=

            // Handle token resolution (server-side only)
            if (!string.IsNullOrEmpty(side.Token)) {
                try {
                    var (base64Data, resolvedFileName) = await ResolveTokenToBase64Async(side.Token);
                    // Output as olddata/oldname or newdata/newname
                    queryParams.Add($"{prefix}data={base64Data}");
                    queryParams.Add($"{prefix}name={Uri.EscapeDataString(resolvedFileName)}");
                } catch (TokenExpiredException ex) {
                    // Re-throw with additional context
                    throw new TokenExpiredException(
                        $"Token has expired and needs to be refreshed: {string.Join(", ", ex.ExpiredTokens)}",
                        ex.ExpiredTokens
                    );
                }
            } else if (!string.IsNullOrEmpty(side.Path)) {
                // Use path directly
                // Param name: old= or new=
                queryParams.Add($"{prefix}={Uri.EscapeDataString(side.Path)}");
            }

            // Add password if present (applies to both token and path modes)
            // Parameter name: oldpassword= or newpassword=
            if (!string.IsNullOrEmpty(side.Password)) {
                queryParams.Add($"{prefix}password={Uri.EscapeDataString(side.Password)}");
            }

            // Add selection
            // Parameter name: oldselection= or newselection=
            if (side.Selection != null) {
                // The selection is sent as snake_case JSON and escaped as one value, so it fits in
                // a single query parameter.
                var selectionJson = SnakeCaseJsonOptions.Serialize(side.Selection);
                queryParams.Add($"{prefix}selection={Uri.EscapeDataString(selectionJson)}");
            }
        }
    }
}
