/*
 * Builds the navigation path for a NetDocs document from two API calls. The V1 call supplies the
 * repository (Account) and cabinet. The V2 call supplies the ancestor chain, and
 * BuildNavigationPath joins these into segments. Null is returned when the location, repository or
 * cabinet is missing; the ancestor call is skipped then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.Dms.NetDocuments.Api;
using Lornetec.Dms.NetDocuments.Adapters;
using log4net;

namespace Lornetec.Dms.NetDocuments;

// Resolves the UI-facing NavigationPath for a NetDocs item:
// "Repo/Cabinet[/FavoriteWorkspaces/<id>][/Folders/<id>/...]".
public class NetDocsPathResolver
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(NetDocsPathResolver));

    private readonly NetDocsApiV2Documents netDocsApiV2Documents;
    private readonly NetDocsApiV1Documents netDocsApiV1Documents;

    public NetDocsPathResolver(
        NetDocsApiV2Documents netDocsApiV2Documents,
        NetDocsApiV1Documents netDocsApiV1Documents)
    {
        this.netDocsApiV2Documents = netDocsApiV2Documents;
        this.netDocsApiV1Documents = netDocsApiV1Documents;
    }

    /// <summary>
    /// Static and free of API calls, so the path layout can be checked on its own; it returns null
    /// unless both repository and cabinet are non-blank.
    /// </summary>
    internal static string? BuildNavigationPath(
        string? repositoryId,
        string? cabinetId,
        IReadOnlyList<Models.Ancestor>? ancestors)
    {
        if (string.IsNullOrWhiteSpace(repositoryId) || string.IsNullOrWhiteSpace(cabinetId)) return null;

        var segments = new List<string> { repositoryId!, cabinetId! };

        // With no ancestors the path is just the two root segments, e.g. "R/C".
        if (ancestors is null || ancestors.Count == 0) return string.Join("/", segments);

        // Filter to Workspace/Folder ancestors, trim their ids and drop empties/whitespace,
        // so that a null/empty id doesn't emit a dangling "/" segment.
        var workspaceIds = ancestors
            .Where(a => string.Equals(a.Type, "Workspace", StringComparison.OrdinalIgnoreCase))
            .Select(a => a.Id?.Trim())
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .ToList();

        var folderIds = ancestors
            .Where(a => string.Equals(a.Type, "Folder", StringComparison.OrdinalIgnoreCase))
            .Select(a => a.Id?.Trim())
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .ToList();

        // Only one workspace is supported in the path; if more are returned, only the
        // first is used and a warning is logged.
        if (workspaceIds.Count > 1)
        {
            Log.Warn($"NetDocs returned {workspaceIds.Count} workspace ancestors; using innermost only.");
        }

        // Folders are emitted in the reverse of the API order: ancestors [Folder B, Folder A,
        // Workspace W] with repo R and cabinet C give "R/C/FavoriteWorkspaces/W/Folders/A/B".
        folderIds.Reverse();

        // The workspace segment goes in only if a non-empty workspace id was found.
        string? workspaceId = workspaceIds.FirstOrDefault();
        // The blank-id filter above leaves null only when no workspace id is present, so a
        // workspace with an empty id adds no segment.
        if (workspaceId is not null)
        {
            segments.Add("FavoriteWorkspaces");
            segments.Add(workspaceId);
        }

        if (folderIds.Count > 0)
        {
            segments.Add("Folders");
            segments.AddRange(folderIds!);
        }

        return string.Join("/", segments);
    }

    public Task<string?> GetFileLocationAsync(NetDocsFileDescriptor file) 
        => GetFileLocationAsync(file.DocumentId);
    
    public async Task<string?> GetFileLocationAsync(string documentId)
    {
        // The V1 document info supplies the repository and cabinet; a null result or location
        // returns null.
        var info = await netDocsApiV1Documents
            .GetDocumentInfoAsync(documentId)
            .ConfigureAwait(false);

        if (info?.Location is null) return null;

        string? repo = info.Location.Account?.Trim();
        string? cab = info.Location.Cabinet?.Trim();

        if (string.IsNullOrWhiteSpace(repo) || string.IsNullOrWhiteSpace(cab))
        {
            Log.Warn($"Missing repo/cabinet for {documentId}: repo='{repo}', cab='{cab}'");
            return null;
        }

        // The ancestor call runs only after the location has been validated, so a document without
        // a location costs one request.
        var ancestors = await netDocsApiV2Documents
            .GetDocumentAncestorsAsync(documentId)
            .ConfigureAwait(false);

        // A null ancestor response falls back to the "repo/cabinet" root path.
        string? path = BuildNavigationPath(repo, cab, ancestors?.Ancestors);

        Log.Debug($"NetDocsPathResolver.GetFileLocationAsync → '{path}' (docId={documentId})");
        return path;
    }
}
