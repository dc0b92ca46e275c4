using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Threading.Tasks;
using Lornetec.HttpListener.CompareTool.Exceptions;
using Lornetec.HttpListener.CompareTool.Models;
using log4net;

namespace Lornetec.HttpListener.CompareTool.Services.V2;

public partial class QueryService : IDisposable
{
    /// <summary>
    /// Cancel a job via IPC-served named pipe.
    /// </summary>
    public async Task<bool> CancelJobAsync(string jobId)
    {
        // Any exception is logged and turned into false, including failures while serializing the
        // command or running the IPC call. A caller therefore sees the same result for a transport
        // failure as for a reply that does not confirm cancellation.
        try
        {
            // The wire format is the literal prefix "QUERY:" followed directly by the JSON of a
            // QueryCommand holding the command name "CancelJobCommand" and the job id.
            var queryMessage = "QUERY:" + JsonSerializer.Serialize(
                new QueryCommand<string, string>("CancelJobCommand", jobId));

            // Task.Run invokes _ipcQuery on a thread-pool thread, and the await hands its string
            // reply back to this method.
            var response = await System.Threading.Tasks.Task.Run(() => _ipcQuery(queryMessage));
            // Both conditions must hold. "CONTENT:job cancelled" yields true, while "CONTENT:not
            // found" or "ERROR: cancelled" yield false. string.Contains is ordinal and
            // case-sensitive here, so a reply with "Cancelled" capitalised would also yield false.
            return response.StartsWith("CONTENT:", StringComparison.Ordinal)
                   && response.Contains("cancelled");
        }
        catch (Exception ex)
        {
            Log.Error("Error cancelling job " + jobId + " via IPC: " + ex.Message, ex);
            return false;
        }
    }

    #region Main Query Methods

    public async Task<string> ProcessCompareRequestAsync(CompareRequest request, bool backgroundMode = false)
    {
        // Shared parameters are added before any branch runs, so they always lead the query string
        // in this insertion order.
        var queryParameters = new List<string>();

        // Add common parameters
        if (!string.IsNullOrEmpty(request.Source))
        {
            // Uri.EscapeDataString percent-encodes reserved characters so a value cannot break the
            // query syntax. For example, a source of "a&b=c" becomes "a%26b%3Dc" instead of
            // creating a spurious parameter.
            queryParameters.Add($"source={Uri.EscapeDataString(request.Source)}");
        }

        if (backgroundMode)
        {
            queryParameters.Add("background_mode=true");
        }

        // run is always present. bool.ToString gives "True" or "False", which are lowered with the
        // invariant culture to "true" or "false".
        queryParameters.Add($"run={request.Run.ToString().ToLower(CultureInfo.InvariantCulture)}");

        if (!string.IsNullOrEmpty(request.Profile))
        {
            queryParameters.Add($"profile={Uri.EscapeDataString(request.Profile)}");
        }

        if (!string.IsNullOrEmpty(request.ComparisonType))
        {
            queryParameters.Add($"comparisonType={Uri.EscapeDataString(request.ComparisonType)}");
        }

        if (request.HideChanges.HasValue)
        {
            queryParameters.Add(
                $"hideChanges={request.HideChanges.Value.ToString().ToLower(CultureInfo.InvariantCulture)}");
        }

        // A non-null OCR setting can still produce no parameter if BuildOcrString returns null or
        // an empty string.
        if (request.UseOcr != null)
        {
            var ocrString = BuildOcrString(request.UseOcr);
            if (!string.IsNullOrEmpty(ocrString))
            {
                queryParameters.Add($"ocr={Uri.EscapeDataString(ocrString)}");
            }
        }

        if (request.PreviewText.HasValue)
        {
            queryParameters.Add(
                $"previewText={request.PreviewText.Value.ToString().ToLower(CultureInfo.InvariantCulture)}");
        }

        // Handle one-click comparison
        if (request.OneClick == true)
        {
            // One-click returns the shared parameters only, under the oneclick host. Paths, tokens
            // and the other inputs on the request are not consulted.
            var queryString = string.Join("&", queryParameters);
            return $"lornetec://oneclick?{queryString}";
        }

        // Handle compare open docs
        if (request.CompareOpenDocs == true)
        {
            // Every open file is added as a repeated files= parameter. An empty list aborts with
            // ArgumentException rather than producing a comparison with no files.
            var openFiles = await GetOpenFilesAsync();
            if (openFiles.Count == 0)
            {
                throw new ArgumentException("No open documents found.");
            }

            foreach (var file in openFiles)
            {
                queryParameters.Add($"files={Uri.EscapeDataString(file.FilePath)}");
            }

            var queryString = string.Join("&", queryParameters);
            return $"lornetec://compare?{queryString}";
        }

        // Handle compare versions
        if (request.CompareVersions != null)
        {
            // Both File and Mode are passed to Uri.EscapeDataString, so each is expected to be a
            // non-null string when CompareVersions is set.
            queryParameters.Add($"file={Uri.EscapeDataString(request.CompareVersions.File)}");
            queryParameters.Add($"mode={Uri.EscapeDataString(request.CompareVersions.Mode)}");

            var queryString = string.Join("&", queryParameters);
            return $"lornetec://compareversions?{queryString}";
        }

        // Handle file paths with optional passwords and selections
        if (!string.IsNullOrEmpty(request.OlderPath) && !string.IsNullOrEmpty(request.NewerPath))
        {
            // This branch needs both paths, which means the later mixed and single-path branches
            // only see requests where at most one path is set.
            queryParameters.Add($"old={Uri.EscapeDataString(request.OlderPath)}");
            queryParameters.Add($"new={Uri.EscapeDataString(request.NewerPath)}");

            if (!string.IsNullOrEmpty(request.OlderPassword))
            {
                queryParameters.Add($"oldpassword={Uri.EscapeDataString(request.OlderPassword)}");
            }

            if (!string.IsNullOrEmpty(request.NewerPassword))
            {
                queryParameters.Add($"newpassword={Uri.EscapeDataString(request.NewerPassword)}");
            }

            if (request.OlderSelection != null)
            {
                // Selections travel as JSON and are then escaped, so the braces, quotes and commas
                // of the serialized object become percent-encoded inside one parameter value.
                var oldSelectionJson = JsonSerializer.Serialize(request.OlderSelection);
                queryParameters.Add($"oldselection={Uri.EscapeDataString(oldSelectionJson)}");
            }

            if (request.NewerSelection != null)
            {
                var newSelectionJson = JsonSerializer.Serialize(request.NewerSelection);
                queryParameters.Add($"newselection={Uri.EscapeDataString(newSelectionJson)}");
            }

            var queryString = string.Join("&", queryParameters);
            return $"lornetec://compare?{queryString}";
        }

        // Handle mixed file path + token comparison
        if ((!string.IsNullOrEmpty(request.OlderToken) && !string.IsNullOrEmpty(request.NewerPath))
            || (!string.IsNullOrEmpty(request.OlderPath) && !string.IsNullOrEmpty(request.NewerToken)))
        {
            // Handle case where older is token and newer is file path
            if (!string.IsNullOrEmpty(request.OlderToken))
            {
                // This branch is reached only when exactly one path is set and a token covers the
                // other side. If a side has both a token and a path, the token takes precedence
                // and that path is dropped.
                try
                {
                    var (olderData, olderName) = await GetDataFromTokenAsync(request.OlderToken);
                    // The data value is appended exactly as GetDataFromTokenAsync returns it, with
                    // no escaping here, whereas the name is escaped.
                    queryParameters.Add($"olddata={olderData}");
                    queryParameters.Add($"oldname={Uri.EscapeDataString(olderName)}");
                }
                catch (TokenExpiredException ex)
                {
                    // The rethrow keeps the same expired-token list under a new message. Because
                    // it happens before the newer side is handled, the newer token is never
                    // resolved in that case.
                    throw new TokenExpiredException(
                        $"Token has expired and needs to be refreshed: {string.Join(", ", ex.ExpiredTokens)}",
                        ex.ExpiredTokens);
                }

                if (!string.IsNullOrEmpty(request.OlderPassword))
                {
                    queryParameters.Add($"oldpassword={Uri.EscapeDataString(request.OlderPassword)}");
                }

                if (request.OlderSelection != null)
                {
                    var oldSelectionJson = JsonSerializer.Serialize(request.OlderSelection);
                    queryParameters.Add($"oldselection={Uri.EscapeDataString(oldSelectionJson)}");
                }
            }
            else
            {
                // Older is file path
                queryParameters.Add($"old={Uri.EscapeDataString(request.OlderPath)}");
                if (!string.IsNullOrEmpty(request.OlderPassword))
                {
                    queryParameters.Add($"oldpassword={Uri.EscapeDataString(request.OlderPassword)}");
                }

                if (request.OlderSelection != null)
                {
                    var oldSelectionJson = JsonSerializer.Serialize(request.OlderSelection);
                    queryParameters.Add($"oldselection={Uri.EscapeDataString(oldSelectionJson)}");
                }
            }

            // Handle case where newer is token and older was file path
            if (!string.IsNullOrEmpty(request.NewerToken))
            {
                // The newer token is only resolved after the older side completed without
                // throwing.
                try
                {
                    var (newerData, newerName) = await GetDataFromTokenAsync(request.NewerToken);
                    queryParameters.Add($"newdata={newerData}");
                    queryParameters.Add($"newname={Uri.EscapeDataString(newerName)}");
                }
                catch (TokenExpiredException ex)
                {
                    throw new TokenExpiredException(
                        $"Token has expired and needs to be refreshed: {string.Join(", ", ex.ExpiredTokens)}",
                        ex.ExpiredTokens);
                }

                if (!string.IsNullOrEmpty(request.NewerPassword))
                {
                    queryParameters.Add($"newpassword={Uri.EscapeDataString(request.NewerPassword)}");
                }

                if (request.NewerSelection != null)
                {
                    var newSelectionJson = JsonSerializer.Serialize(request.NewerSelection);
                    queryParameters.Add($"newselection={Uri.EscapeDataString(newSelectionJson)}");
                }
            }
            else
            {
                // Newer is file path
                queryParameters.Add($"new={Uri.EscapeDataString(request.NewerPath)}");
                if (!string.IsNullOrEmpty(request.NewerPassword))
                {
                    queryParameters.Add($"newpassword={Uri.EscapeDataString(request.NewerPassword)}");
                }

                if (request.NewerSelection != null)
                {
                    var newSelectionJson = JsonSerializer.Serialize(request.NewerSelection);
                    queryParameters.Add($"newselection={Uri.EscapeDataString(newSelectionJson)}");
                }
            }

            var queryString = string.Join("&", queryParameters);
            return $"lornetec://compare?{queryString}";
        }

        // Handle case where only one file path is available
        if (!string.IsNullOrEmpty(request.OlderPath) || !string.IsNullOrEmpty(request.NewerPath))
        {
            // Process the available files
            if (!string.IsNullOrEmpty(request.OlderPath))
            {
                // This branch is reached when only one path is set and no token sits on the
                // opposite side. Any token on the same side as the path is ignored, and the URI
                // carries only old= or only new=.
                queryParameters.Add($"old={Uri.EscapeDataString(request.OlderPath)}");
                if (!string.IsNullOrEmpty(request.OlderPassword))
                {
                    queryParameters.Add($"oldpassword={Uri.EscapeDataString(request.OlderPassword)}");
                }

                if (request.OlderSelection != null)
                {
                    var oldSelectionJson = JsonSerializer.Serialize(request.OlderSelection);
                    queryParameters.Add($"oldselection={Uri.EscapeDataString(oldSelectionJson)}");
                }
            }

            if (!string.IsNullOrEmpty(request.NewerPath))
            {
                queryParameters.Add($"new={Uri.EscapeDataString(request.NewerPath)}");
                if (!string.IsNullOrEmpty(request.NewerPassword))
                {
                    queryParameters.Add($"newpassword={Uri.EscapeDataString(request.NewerPassword)}");
                }

                if (request.NewerSelection != null)
                {
                    var newSelectionJson = JsonSerializer.Serialize(request.NewerSelection);
                    queryParameters.Add($"newselection={Uri.EscapeDataString(newSelectionJson)}");
                }
            }

            var queryString = string.Join("&", queryParameters);
            return $"lornetec://compare?{queryString}";
        }

        // Token-only logic (both tokens present)
        if (!string.IsNullOrEmpty(request.OlderToken) && !string.IsNullOrEmpty(request.NewerToken))
        {
            // This branch is reached only when neither path is set and both tokens are. Both
            // tokens are always attempted, so a single exception can report both expirations
            // instead of stopping at the first.
            var expiredTokens = new List<string>();

            string? olderData = null;
            string? olderName = null;
            try
            {
                (olderData, olderName) = await GetDataFromTokenAsync(request.OlderToken);
            }
            catch (TokenExpiredException ex)
            {
                expiredTokens.AddRange(ex.ExpiredTokens);
            }

            string? newerData = null;
            string? newerName = null;
            try
            {
                (newerData, newerName) = await GetDataFromTokenAsync(request.NewerToken);
            }
            catch (TokenExpiredException ex)
            {
                expiredTokens.AddRange(ex.ExpiredTokens);
            }

            // Other exception types from GetDataFromTokenAsync are not caught and leave the method
            // directly. Only expirations are gathered here and reported together.
            if (expiredTokens.Count > 0)
            {
                throw new TokenExpiredException(
                    $"Token(s) have expired and need to be refreshed: {string.Join(", ", expiredTokens)}",
                    expiredTokens);
            }

            // This point is reached only when both resolutions returned normally. As in the mixed
            // branch, data values are inserted unescaped and names escaped.
            queryParameters.Add($"olddata={olderData}");
            queryParameters.Add($"oldname={Uri.EscapeDataString(olderName)}");
            queryParameters.Add($"newdata={newerData}");
            queryParameters.Add($"newname={Uri.EscapeDataString(newerName)}");

            if (!string.IsNullOrEmpty(request.OlderPassword))
            {
                queryParameters.Add($"oldpassword={Uri.EscapeDataString(request.OlderPassword)}");
            }

            if (!string.IsNullOrEmpty(request.NewerPassword))
            {
                queryParameters.Add($"newpassword={Uri.EscapeDataString(request.NewerPassword)}");
            }

            if (request.OlderSelection != null)
            {
                var oldSelectionJson = JsonSerializer.Serialize(request.OlderSelection);
                queryParameters.Add($"oldselection={Uri.EscapeDataString(oldSelectionJson)}");
            }

            if (request.NewerSelection != null)
            {
                var newSelectionJson = JsonSerializer.Serialize(request.NewerSelection);
                queryParameters.Add($"newselection={Uri.EscapeDataString(newSelectionJson)}");
            }

            var queryString = string.Join("&", queryParameters);
            return $"lornetec://compare?{queryString}";
        }

        // Handle a single token
        if (!string.IsNullOrEmpty(request.OlderToken) || !string.IsNullOrEmpty(request.NewerToken))
        {
            // Only one of the two tokens can be set here, because the both-tokens case returned
            // earlier. The try also wraps the password and selection handling, but it catches only
            // TokenExpiredException.
            if (!string.IsNullOrEmpty(request.OlderToken))
            {
                try
                {
                    var (olderData, olderName) = await GetDataFromTokenAsync(request.OlderToken);
                    queryParameters.Add($"olddata={olderData}");
                    queryParameters.Add($"oldname={Uri.EscapeDataString(olderName)}");

                    if (!string.IsNullOrEmpty(request.OlderPassword))
                    {
                        queryParameters.Add($"oldpassword={Uri.EscapeDataString(request.OlderPassword)}");
                    }

                    if (request.OlderSelection != null)
                    {
                        var oldSelectionJson = JsonSerializer.Serialize(request.OlderSelection);
                        queryParameters.Add($"oldselection={Uri.EscapeDataString(oldSelectionJson)}");
                    }
                }
                catch (TokenExpiredException ex)
                {
                    throw new TokenExpiredException(
                        $"Token has expired and needs to be refreshed: {string.Join(", ", ex.ExpiredTokens)}",
                        ex.ExpiredTokens);
                }
            }

            // The newer token is handled independently of the older block. Since at most one token
            // is present in this branch, only one of the two blocks adds parameters.
            if (!string.IsNullOrEmpty(request.NewerToken))
            {
                try
                {
                    var (newerData, newerName) = await GetDataFromTokenAsync(request.NewerToken);
                    queryParameters.Add($"newdata={newerData}");
                    queryParameters.Add($"newname={Uri.EscapeDataString(newerName)}");

                    if (!string.IsNullOrEmpty(request.NewerPassword))
                    {
                        queryParameters.Add($"newpassword={Uri.EscapeDataString(request.NewerPassword)}");
                    }

                    if (request.NewerSelection != null)
                    {
                        var newSelectionJson = JsonSerializer.Serialize(request.NewerSelection);
                        queryParameters.Add($"newselection={Uri.EscapeDataString(newSelectionJson)}");
                    }
                }
                catch (TokenExpiredException ex)
                {
                    throw new TokenExpiredException(
                        $"Token has expired and needs to be refreshed: {string.Join(", ", ex.ExpiredTokens)}",
                        ex.ExpiredTokens);
                }
            }

            var queryString = string.Join("&", queryParameters);
            return $"lornetec://compare?{queryString}";
        }

        // Handle regular tokens array
        if (request.Tokens != null && request.Tokens.Length > 0)
        {
            // Each token is resolved in array order, and every expiration is collected before a
            // single exception is raised. This lets the caller refresh all expired tokens in one
            // pass.
            var expiredTokens = new List<string>();
            // tokenData is appended in token order and skips expired entries. When nothing
            // expired, it lines up one-to-one with request.Tokens.
            var tokenData = new List<(string data, string name)>();

            for (var i = 0; i < request.Tokens.Length; i++)
            {
                try
                {
                    var (data, name) = await GetDataFromTokenAsync(request.Tokens[i]);
                    tokenData.Add((data, name));
                }
                catch (TokenExpiredException ex)
                {
                    expiredTokens.AddRange(ex.ExpiredTokens);
                }
            }

            if (expiredTokens.Count > 0)
            {
                throw new TokenExpiredException(
                    $"Token(s) have expired and need to be refreshed: {string.Join(", ", expiredTokens)}",
                    expiredTokens);
            }

            // Pairs are emitted in order as repeated keys. For example, tokens [A, B] produce
            // filedata=dA&filename=nA&filedata=dB&filename=nB, so the receiver must match data and
            // names by position.
            foreach (var (data, name) in tokenData)
            {
                queryParameters.Add($"filedata={data}");
                queryParameters.Add($"filename={Uri.EscapeDataString(name)}");
            }

            var queryString = string.Join("&", queryParameters);
            return $"lornetec://compare?{queryString}";
        }

        // Handle paths
        if (request.Paths != null && request.Paths.Length > 0)
        {
            // Each path becomes a repeated files= parameter, the same key the open-documents
            // branch uses, in array order.
            for (var i = 0; i < request.Paths.Length; i++)
            {
                queryParameters.Add($"files={Uri.EscapeDataString(request.Paths[i])}");
            }

            var queryString = string.Join("&", queryParameters);
            return $"lornetec://compare?{queryString}";
        }

        // Reached when every earlier test failed, which includes requests whose Tokens or Paths
        // arrays are present but empty.
        throw new ArgumentException("No valid comparison input provided. Must specify tokens, paths, or one-click options.");
    }

    #endregion
}
