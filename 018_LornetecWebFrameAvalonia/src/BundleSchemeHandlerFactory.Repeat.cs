using System;
using System.IO;
using System.Reflection;
using Lornetec.WebFrame.Avalonia.BrowserHandlers;
using log4net;
using Xilium.CefGlue;

namespace Lornetec.WebFrame.Avalonia
{
    /// <summary>
    /// Serves files for an opaque origin (e.g. <c>bundles://app.local/foo.js</c>) from
    /// an in-process folder via the native CEF scheme-handler API. Path traversal is
    /// rejected: the request path must canonicalise to a location under
    /// <see cref="_localFilesRoot"/>. Register with <see cref="CustomSchemeRegistration"/>
    /// because the scheme is non-standard.
    /// </summary>
    public sealed class BundleSchemeHandlerFactory : CefSchemeHandlerFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(
            MethodBase.GetCurrentMethod()!.DeclaringType);

        private readonly string _localFilesRoot;
        private readonly string _domainName;

        public BundleSchemeHandlerFactory(string localFilesRoot, string domainName)
        {
            _localFilesRoot = localFilesRoot;
            _domainName = domainName;
        }

        /// <summary>
        /// Creates a new resource handler for the given request by mapping the URL path
        /// onto a file under the configured root.
        /// </summary>
        protected override CefResourceHandler Create(
            CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
        {
            try
            {
                // The authority part of the URL is ignored; only the path picks the file, so
                // _domainName does not filter requests.
                var uri = new Uri(request.Url);
                var relative = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
                if (string.IsNullOrEmpty(relative))
                    relative = "index.html";

                var fullRoot = Path.GetFullPath(_localFilesRoot);
                // Trailing separator keeps sibling folders sharing the root's name prefix from
                // passing the StartsWith check.
                if (!fullRoot.EndsWith(Path.DirectorySeparatorChar))
                    fullRoot += Path.DirectorySeparatorChar;

                // GetFullPath resolves "..", so traversal attempts land outside fullRoot and fail
                // the check.
                var combined = Path.GetFullPath(Path.Combine(fullRoot, relative.Replace('/', Path.DirectorySeparatorChar)));
                if (!combined.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Warn("Rejected out-of-root request: " + request.Url + " -> " + combined);
                    // Returning null lets CEF fail the request with no handler.
                    return null;
                }

                if (!File.Exists(combined))
                {
                    Log.Warn("Bundle asset not found: " + request.Url + " -> " + combined);
                    return null;
                }

                // GetMimeType takes the extension without its dot; unknown or missing extensions
                // fall back to application/octet-stream.
                var mime = CefRuntime.GetMimeType(Path.GetExtension(combined).TrimStart('.')) ?? "application/octet-stream";
                return new FileCefResourceHandler(combined, mime);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to create handler for " + request.Url, ex);
                return null;
            }
        }
    }
}
