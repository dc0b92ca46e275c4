#nullable enable

using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;

using Microsoft.Graph.Models;

namespace Lornetec.Dms.SharePoint;

/// <summary>
/// Internal HTTP transport carrier for the SharePoint DMS connector. Owns the shared
/// <see cref="HttpClient"/> used for downloads plus small file helpers.
/// </summary>
internal static class SharePointFileTransport
{
    // Download timeout for the saved-file path.
    private static readonly TimeSpan DownloadTimeout = TimeSpan.FromMinutes(5);

    /// <summary>
    /// One client is shared by all downloads so pooled sockets are reused; disposing it would break
    /// every later download.
    /// </summary>
    internal static readonly HttpClient DownloadHttpClient = BuildDownloadHttpClient();

    private static HttpClient BuildDownloadHttpClient()
    {
        // Recycling pooled connections every five minutes lets long-lived connections pick up DNS
        // changes.
        HttpMessageHandler handler = new SocketsHttpHandler
        {
            PooledConnectionLifetime = TimeSpan.FromMinutes(5),
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
        };

        var downloadHttpClient = new HttpClient(handler, disposeHandler: true);
        // The five-minute limit covers the whole request, so one very large or slow download fails
        // once it runs past it.
        downloadHttpClient.Timeout = DownloadTimeout;

        // Prefers the informational version, then the assembly version, and finally "unknown", so
        // the header is always well-formed.
        var version = typeof(SharePointFileTransport).Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?
            .InformationalVersion
            ?? typeof(SharePointFileTransport).Assembly.GetName().Version?.ToString()
            ?? "unknown";

        downloadHttpClient.DefaultRequestHeaders.UserAgent.ParseAdd(
            $"ISV/1.0 Lornetec/{version}");

        return downloadHttpClient;
    }

    /// <summary>
    /// Replaces the destination file with the contents of the source file via
    /// <see cref="File.Move(String,String,Boolean)"/> with overwrite true.
    /// </summary>
    internal static void AtomicReplace(string from, string to)
    {
        // Overwrite true replaces an existing destination; a missing source or locked destination
        // throws to the caller.
        System.IO.File.Move(from, to, overwrite: true);
    }

    /// <summary>
    /// Best-effort temp-file cleanup. Swallows all exceptions.
    /// </summary>
    internal static void TryDeleteTempFile(string path)
    {
        // Callers use this from error paths, so a failed delete must never replace the exception
        // already in flight.
        try
        {
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
        }
        catch
        {
            // Best-effort cleanup; do not let a delete-failure mask the original error.
        }
    }

    /// <summary>
    /// Reads <c>@microsoft.graph.downloadUrl</c> from the DriveItem's AdditionalData
    /// dictionary. Returns null if absent or malformed.
    /// </summary>
    internal static string? TryGetDownloadUrl(DriveItem? item)
    {
        if (item?.AdditionalData == null)
        {
            return null;
        }

        // Only a non-empty string counts; a missing key, a non-string value or an empty string all
        // yield null.
        if (item.AdditionalData.TryGetValue("@microsoft.graph.downloadUrl", out var url)
            && url is string s
            && !string.IsNullOrEmpty(s))
        {
            return s;
        }

        return null;
    }
} // static class SharePointFileTransport
