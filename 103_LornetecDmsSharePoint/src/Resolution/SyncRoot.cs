namespace Lornetec.Dms.SharePoint.Resolution;

/// <summary>
/// A OneDrive / SharePoint sync root mapping: local mount point ↔ web URL namespace.
/// </summary>
public sealed record SyncRoot(string MountPoint, Uri UrlNamespace, SyncRootKind Kind);
