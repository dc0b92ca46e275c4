namespace Lornetec.Dms.SharePoint.Resolution;

/// <summary>
/// A SharePoint drive item resolved to a staged local copy.
/// </summary>
/// <param name="DriveId">The containing drive.</param>
/// <param name="ItemId">The drive item's identifier within the drive.</param>
/// <param name="WebUrl">The document's web URL on SharePoint.</param>
/// <param name="DisplayName">The document's file name.</param>
/// <param name="ETag">The document's ETag.</param>
/// <param name="LastModified">When the document was last modified on SharePoint.</param>
/// <param name="LocalPath">The staged local copy of the document.</param>
/// <param name="SyncState">Whether the staged copy is current with SharePoint.</param>
/// <param name="VersionId">The document version, or <see langword="null"/> when unknown.</param>
/// <param name="OwningHomeAccountId">The owning home account, or <see langword="null"/> when unknown.</param>
public sealed record ResolvedFile(
    string DriveId,
    string ItemId,
    Uri WebUrl,
    string DisplayName,
    string ETag,
    DateTimeOffset LastModified,
    string LocalPath,
    LocalSyncState SyncState,
    string? VersionId = null,
    string? OwningHomeAccountId = null);
