/*
 * Serves browser requests for a custom scheme from local files. Create tries three sources in
 * turn: a directory registered under the URL's first path segment, then an exact URL registered to
 * one file, then a folder handler rooted at the bundle's local files root. RegisterDirectory and
 * RegisterUrl fill two dictionaries, so registrations apply only to requests made after those
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ElraVan.WebHost;
using CefSharp;
using CefSharp.SchemeHandler;
using Lornetec.Utilities.NetStandard;
using log4net;

namespace Lornetec.CompareTool.ComparisonDisplay
{
    public class ComparisonSchemeHandlerFactory : ISchemeHandlerFactory
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ComparisonSchemeHandlerFactory));

        /// <summary>
        /// Fallback handler source, built only outside the test framework and only once the local
        /// files root is confirmed to exist.
        /// </summary>
        private readonly CefCustomScheme previewScheme;

        /// <summary>
        /// Keys are matched against the Uri.ToString form of each request URL, so they must be
        /// written in that normalized form.
        /// </summary>
        private readonly Dictionary<string, string> registeredUris;
        private readonly Dictionary<string, string> registeredDirs;

        public ComparisonSchemeHandlerFactory()
        {
            var localFilesRoot = BundleResources.LocalFilesRoot;
            if (!Utils.IsTestFramework())
            {
                if (!Directory.Exists(localFilesRoot))
                {
                    throw new DirectoryNotFoundException("Expected local files root: [" + localFilesRoot + "] does not exist");
                }

                previewScheme = new CefCustomScheme
                {
                    SchemeName = BundleResources.SchemeName,
                    DomainName = BundleResources.DomainName,
                    SchemeHandlerFactory = new FolderSchemeHandlerFactory(localFilesRoot, null, BundleResources.DomainName)
                };
            }

            registeredUris = new Dictionary<string, string>();
            registeredDirs = new Dictionary<string, string>();
        }

        public void RegisterUrl(string uri, string localFilePath)
        {
            // Registering the same URI again replaces its file path.
            registeredUris[uri] = localFilePath;
        }

        public void RegisterDirectory(string name, string localDir)
        {
            // Add throws ArgumentException if the name is already registered.
            registeredDirs.Add(name, localDir);
        }

        public IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request)
        {
            var optionalRequestUri = new Uri(request.Url).ToString();
            var parts = optionalRequestUri.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);


            var directoryName = parts[2];
            if (registeredDirs.TryGetValue(directoryName, out var localOptionalDir))
            {
                var trimmedRelPath = new string[parts.Length - 3];
                Array.Copy(parts, 3, trimmedRelPath, 0, parts.Length - 3);

                // For the example above this gives sub\file.png.
                var fileSystemRelPath = string.Join(@"\", trimmedRelPath);
                var optionalFullFileSystemPath = Path.GetFullPath(Path.Combine(localOptionalDir, fileSystemRelPath));
                // GetFullPath on the combined path resolves any .. segments first; the trailing
                // separator keeps a sibling such as C:\data2 from counting as inside C:\data.
                var fullDirPath = Path.GetFullPath(localOptionalDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (!optionalFullFileSystemPath.StartsWith(fullDirPath, StringComparison.OrdinalIgnoreCase))
                {
                    log.Warn($"Serving URL: [{request.Url}], resulting file [{optionalFullFileSystemPath}] is outside [{fullDirPath}]");
                    // Returning null gives no handler for this request.
                    return null;
                }

                if (!File.Exists(optionalFullFileSystemPath))
                {
                    log.Warn($"Serving URL: [{request.Url}], resulting file [{optionalFullFileSystemPath}] was not found");
                    return null;
                }

                var mimeType = Cef.GetMimeType(Path.GetExtension(optionalFullFileSystemPath));

                return ResourceHandler.FromFilePath(optionalFullFileSystemPath, mimeType);
            }

            if (registeredUris.TryGetValue(optionalRequestUri, out var localOptionalFile))
            {
                var mimeType = Cef.GetMimeType(Path.GetExtension(localOptionalFile));

                if (!File.Exists(localOptionalFile))
                {
                    log.Warn($"Serving URL: [{request.Url}], resulting file [{localOptionalFile}] was not found");
                    return null;
                }

                return ResourceHandler.FromFilePath(localOptionalFile, mimeType);
            }

            // Neither registration matched, so the request goes to the folder handler over the
            // local files root.
            return previewScheme.SchemeHandlerFactory.Create(browser, frame, schemeName, request);
        }
    }
}
