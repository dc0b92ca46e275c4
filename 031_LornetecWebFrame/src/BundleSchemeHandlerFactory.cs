/*
 * Resolves custom-scheme requests from the embedded browser to local files. Create tries three
 * sources in order: directories registered by name at runtime, single URLs mapped to files, then a
 * folder handler over the bundle root. Both maps are concurrent dictionaries, so registration can
 * run on other threads while requests are served. When the bundle root is missing, the folder
 * handler stays null and a request matching neither map yields null.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using CefSharp;
using CefSharp.SchemeHandler;
using Lornetec.Utilities.NetStandard;
using Lornetec.WebFrame.Abstractions;
using log4net;

namespace Lornetec.WebFrame;

public class BundleSchemeHandlerFactory : ISchemeHandlerFactory
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private static readonly char[] UrlPathSeparator = new[] { '/' };

    readonly ISchemeHandlerFactory wrappedFactory;
    readonly ConcurrentDictionary<string, string> bundleUploadedFiles;
    readonly ConcurrentDictionary<string, string> directories;

    public BundleSchemeHandlerFactory(IBundleResourceProvider provider)
    {
        this.bundleUploadedFiles = new ConcurrentDictionary<string, string>();
        this.directories = new ConcurrentDictionary<string, string>();

        var localFilesRoot = provider.LocalFilesRoot;

        if (Directory.Exists(localFilesRoot))
        {
            // Only this branch creates the fallback handler; every other branch leaves it null.
            this.wrappedFactory = new FolderSchemeHandlerFactory(
                localFilesRoot,
                hostName: provider.DomainName,
                defaultPage: BundleAddress.EntryPoint);
        }
        else if (provider.UseLocalBundleServer)
        {
            Log.Warn($"Bundle root [{localFilesRoot}] does not exist; folder handler disabled, bundle is served from [{provider.LocalBundleServerAddress}]");
        }
        else if (Utils.IsTestFramework())
        {
            Log.Warn($"Bundle root [{localFilesRoot}] does not exist; folder handler disabled under test framework");
        }
        else
        {
            // Outside dev-server mode and test runs, a missing bundle root is fatal.
            throw new DirectoryNotFoundException($"Bundle root [{localFilesRoot}] does not exist");
        }
    }

    public void RegisterUrl(string uri, string localFilePath)
    {
        // Indexer assignment, so registering the same URI again replaces its file path. Keys must
        // match the normalized form that Create looks up, new Uri(url).ToString().
        this.bundleUploadedFiles[uri] = localFilePath;
    }

    public void UnregisterUrl(string uri)
    {
        this.bundleUploadedFiles.TryRemove(uri, out _);
    }

    public string TryGetRegisteredFilePath(string uri)
    {
        return this.bundleUploadedFiles.TryGetValue(uri, out var path) ? path : null;
    }

    public void RegisterDirectory(string name, string localDir)
    {
        // Unlike RegisterUrl, a repeated directory name is rejected rather than replaced.
        if (!this.directories.TryAdd(name, localDir))
        {
            throw new ArgumentException($"Directory '{name}' is already registered");
        }
    }

    public IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request)
    {
        var url = new Uri(request.Url).ToString();
        if (!this.directories.IsEmpty)
        {
            var fileParts = url.Split(UrlPathSeparator, StringSplitOptions.RemoveEmptyEntries);
            if ((fileParts.Length >= 3) && this.directories.TryGetValue(fileParts[2], out var localDir))
            {
                var relative = new string[fileParts.Length - 3];
                Array.Copy(fileParts, 3, relative, 0, relative.Length);

                var root = Path.GetFullPath(localDir);
                // The trailing separator stops the prefix check below from accepting a sibling
                // folder whose name starts with the same text, such as C:\data2 against C:\data.
                if (!root.EndsWith(Path.DirectorySeparatorChar))
                {
                    root += Path.DirectorySeparatorChar;
                }

                var filePathToServe = Path.GetFullPath(Path.Combine(root, Path.Combine(relative)));
                // A path that resolves outside the registered root is refused with null.
                if (!filePathToServe.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Warn($"Rejected out-of-root request: {request.Url} -> {filePathToServe}");
                    return null;
                }

                var fileExists = File.Exists(filePathToServe);

                if (!fileExists)
                {
                    Log.Warn($"Serving URL: [{request.Url}], resulting file [{filePathToServe}] was not found");
                    return null;
                }

                return ResourceHandler.FromFilePath(filePathToServe, Cef.GetMimeType(Path.GetExtension(filePathToServe)), false);
            }
        }

        // Reached when no registered directory matched; the lookup uses the normalized URL string.
        if (this.bundleUploadedFiles.TryGetValue(url, out var uploadedPath))
        {
            var exists = File.Exists(uploadedPath);
            if (!exists)
            {
                Log.Warn($"Serving URL: [{request.Url}], resulting file [{uploadedPath}] was not found");
                return null;
            }

            return ResourceHandler.FromFilePath(uploadedPath, Cef.GetMimeType(Path.GetExtension(uploadedPath)), false);
        }

        // Null when the bundle root was missing at construction.
        return this.wrappedFactory?.Create(browser, frame, schemeName, request);
    }
}
