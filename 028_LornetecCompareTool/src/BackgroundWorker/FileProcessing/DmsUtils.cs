using System.Text.RegularExpressions;
using Lornetec.CompareTool.InputFile;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Dms.Local;
using log4net;

namespace Lornetec.CompareTool.BackgroundWorker.FileProcessing;

public static class DmsUtils
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(DmsUtils));
    /// <summary>
    /// Matches identifiers such as "WORK!1234.1": library before '!', then document and version
    /// numbers separated by a dot.
    /// </summary>
    private static readonly Regex LegacyImanageCloudUrlPattern = new(
        @"^(?<LibraryName>[^!\/]+)!(?<DocumentNumber>\d+)\.(?<VersionNumber>\d+)$",
        RegexOptions.Compiled);

    /// <summary>
    /// GetFileSourceFromDmsType searches this same map, so both directions stay in step when a
    /// source is added here.
    /// </summary>
    private static readonly IReadOnlyDictionary<FileSource, string> SourceToDmsType =
        new Dictionary<FileSource, string>
        {
            [FileSource.Imanage] = "imanage",
            [FileSource.SharePoint] = "sharepoint",
            [FileSource.NetDocuments] = "netdocuments",
            [FileSource.Renvobex] = "renvobex",
            [FileSource.Quaritra] = "quaritra",
            [FileSource.Worldox] = "worldox",
            [FileSource.OneDrive] = "onedrive",
            [FileSource.Local] = "local"
        };

    /// <summary>
    /// Checks if a file path contains DMS metadata using the new resolver-based system
    /// </summary>
    public static (bool isDms, string dmsType, string normalizedPath) GetDmsInfoUsingResolvers(
        string filePath,
        IInputResourceIdentifierResolverService resourceResolverService,
        IImanageService imanageService,
        IImanageEndpointProvider endpointProvider)
    {
        if (string.IsNullOrEmpty(filePath))
        {
            return (false, "none", null);
        }

        // Check if this is an iManage Cloud URL that needs normalization
        var normalizedCloudUrl = TryNormalizeImanageCloudUrl(filePath, imanageService, endpointProvider);
        if (normalizedCloudUrl != null)
        {
            Log.Debug($"Normalized iManage Cloud URL: {filePath} -> {normalizedCloudUrl}");
            filePath = normalizedCloudUrl;
        }

        try
        {
            // Try to resolve the resource identifier
            var inputFile = resourceResolverService.Resolve(filePath) as IDmsInputFile;

            if (inputFile is null)
            {
                // A path no DMS resolver claims is still reported as local when the local resolver
                // can handle it.
                return IsLocalResource(filePath) ? (false, "local", null) : (false, "none", null);
            }

            var dmsType = GetDmsTypeFromFileSource(inputFile.Source);
            return (true, dmsType, inputFile.ResourcePath);
        }
        catch (Exception)
        {
            // If resolution fails but it was a cloud URL, return the normalized path
            if (normalizedCloudUrl != null)
            {
                return (true, "imanage", normalizedCloudUrl);
            }

            // Check if it might still be a local file
            return IsLocalResource(filePath) ? (false, "local", null) : (false, "none", null);
        }
    }

    /// <summary>
    /// Attempts to normalize iManage Cloud URLs to the legacy format
    /// </summary>
    public static string TryNormalizeImanageCloudUrl(string filePath, IImanageService imanageService, IImanageEndpointProvider endpointProvider)
    {
        // Check if this is an iManage Cloud URL pattern
        // Format: https://cloudimanage.com/work/web/library/document/WORK!302934697.1

        if (!Uri.TryCreate(filePath, UriKind.Absolute, out Uri uri))
        {
            return null;
        }

        // Only web URLs are considered; file paths and custom schemes leave the method here.
        if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
        {
            return null;
        }

        // Extract the last segment of the path which should be the document identifier
        string lastSegment = uri.Segments.LastOrDefault(seg => seg != "/");
        if (string.IsNullOrWhiteSpace(lastSegment))
        {
            return null;
        }

        // Unescapes so an encoded '!' in the URL still matches the pattern.
        string documentIdentifier = Uri.UnescapeDataString(lastSegment.Trim('/'));

        // Check if it matches the legacy format: LibraryName!DocumentNumber.VersionNumber
        Match match = LegacyImanageCloudUrlPattern.Match(documentIdentifier);
        if (!match.Success)
        {
            return null;
        }

        try
        {
            var libraryName = match.Groups["LibraryName"].Value;
            // Any result other than a success, including a failure result, is treated as null
            // below.
            ImanageSuccess<IImanageDocumentInfo> documentInfo = imanageService.GetDocumentInfo(libraryName, documentIdentifier)
                as ImanageSuccess<IImanageDocumentInfo>;

            if (documentInfo is null)
            {
                Log.Debug($"Could not retrieve document info for iManage Cloud URL: {filePath}");
                return null;
            }

            var fileName = $"{documentInfo.Result.Name}.{documentInfo.Result.Extension}";
            var tenantHint = ImanageTenantHints.ForResourceUrl(endpointProvider, uri);
            // For example "report" with extension "docx" and identifier "WORK!1234.1" gives
            // "imanage:report.docx:WORK!1234.1", with "@" and the tenant hint appended when one is
            // found.
            var normalized = tenantHint is null
                ? $"imanage:{fileName}:{documentIdentifier}"
                : $"imanage:{fileName}:{documentIdentifier}@{tenantHint}";

            Log.Info($"Successfully normalized iManage Cloud URL to legacy format: {filePath} -> {normalized}");
            return normalized;
        }
        catch (Exception ex)
        {
            Log.Warn($"Failed to normalize iManage Cloud URL: {filePath}", ex);
            return null;
        }
    }

    /// <summary>
    /// Converts FileSource enum to DMS type string
    /// </summary>
    public static string GetDmsTypeFromFileSource(FileSource fileSource)
    {
        // Sources without an entry map to "unknown" rather than throwing.
        return SourceToDmsType.TryGetValue(fileSource, out var value) ? value : "unknown";
    }

    /// <summary>
    /// Converts DMS type string back to FileSource enum
    /// </summary>
    public static FileSource? GetFileSourceFromDmsType(string dmsType)
    {
        // Matching ignores case; an unknown type gives null.
        return SourceToDmsType
            .Where(pair => string.Equals(pair.Value, dmsType, StringComparison.OrdinalIgnoreCase))
            .Select(pair => (FileSource?)pair.Key)
            .FirstOrDefault();
    }

    /// <summary>
    /// Checks if a path is a local resource
    /// </summary>
    private static bool IsLocalResource(string path)
    {
        try
        {
            var localResolver = new LocalInputResourceIdentifierResolver();
            return localResolver.CanHandle(path);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Parses a normalized iManage path and returns file descriptor components
    /// </summary>
    internal static (string documentId, string version, string originalFileName, string displayFileName) ParseImanageNormalizedPath(string normalizedPath)
    {
        // Normalized format: "imanage:filename:LibraryName!DocumentId.Version"
        // Use the actual resolver to parse this properly (it handles legacy format)
        var resolver = new ImanageInputResourceIdentifierResolver();
        var resolved = resolver.Resolve(normalizedPath);

        if (resolved is ImanageFileDescriptor imanageDescriptor)
        {
            // DocumentId format starts with LibraryName as well, for example:
            // WORK!1234.1
            return (
                $"{imanageDescriptor.Library}!{imanageDescriptor.DocumentId}",
                imanageDescriptor.Version,
                imanageDescriptor.OriginalFileName.ToString(),
                imanageDescriptor.DisplayFileName.ToString()
            );
        }

        return (null, null, null, null);
    }

    /// <summary>
    /// Determines whether <paramref name="dmsType"/> is iManage and
    /// <paramref name="normalizedPath"/> uses the iManage normalized prefix,
    /// then extracts the descriptor fields from that path.
    /// Returns <see langword="null"/> when the descriptor is unavailable
    /// (e.g., the path is unresolvable).
    /// </summary>
    internal static (string DocumentId, string Version, string OriginalFileName, string DisplayFileName)? ParseUnresolvedImanage(string dmsType, string normalizedPath)
    {
        if (dmsType?.Equals("imanage", StringComparison.OrdinalIgnoreCase) != true ||
            normalizedPath == null ||
            !normalizedPath.StartsWith("imanage:", StringComparison.OrdinalIgnoreCase))
            return null;

        var (documentId, version, originalFileName, displayFileName) = ParseImanageNormalizedPath(normalizedPath);
        // A null original file name marks a path the resolver could not parse.
        if (originalFileName != null)
            return (documentId, version, originalFileName, displayFileName);

        return null;
    }
}
