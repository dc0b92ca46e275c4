/*
 * Creates a per-request file handler for a registered scheme. The URL path is unescaped and
 * resolved under the local files root, and an empty path means index.html. Requests that resolve
 * outside the root, name a missing file or throw get null instead of a handler. The MIME type
 * comes from CefRuntime by extension, with application/octet-stream as the fallback.
 */
using System;
using System.IO;
using Lornetec.WebFrame.Avalonia.BrowserHandlers;
using Xilium.CefGlue;

namespace Lornetec.WebFrame.Avalonia;

using log4net;
using System.Reflection;

/// <summary>
/// Scheme handler factory that resolves a request URL's path against a local files
/// root and returns a <see cref="FileCefResourceHandler"/> for the matching file.
/// </summary>
public sealed class BundleSchemeHandlerFactory : CefSchemeHandlerFactory
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly string _localFilesRoot;

    // Not consulted when resolving requests.
    private readonly string _domainName;

    public BundleSchemeHandlerFactory(string localFilesRoot, string domainName)
    {
        _localFilesRoot = localFilesRoot;
        _domainName = domainName;
    }

    protected override CefResourceHandler? Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
    {
        try
        {
            var uri = new Uri(request.Url);

            var relative = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
            if (string.IsNullOrEmpty(relative))
            {
                relative = "index.html";
            }

            var root = Path.GetFullPath(_localFilesRoot);
            // The trailing separator makes the prefix check below match whole directory names
            // only.
            if (!root.EndsWith(Path.DirectorySeparatorChar))
            {
                root += Path.DirectorySeparatorChar;
            }
            // GetFullPath collapses ".." segments, so escaping paths become visible to the prefix
            // check.
            var full = Path.GetFullPath(Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar)));

            // Path-escape guard — refuse anything outside the configured root.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                Log.Warn($"Rejected out-of-root request: {request.Url} -> {full}");
                return null;
            }

            if (!File.Exists(full))
            {
                Log.Warn($"Bundle asset not found: {request.Url} -> {full}");
                return null;
            }

            // The extension is passed without its dot, for example "js" from "main.js", unlike the
            // host's RespondWith path.
            var ext = Path.GetExtension(full).TrimStart('.');
            var mimeType = CefRuntime.GetMimeType(ext) ?? "application/octet-stream";
            return new FileCefResourceHandler(full, mimeType);
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to create handler for {request.Url}", ex);
            return null;
        }
    }
}
