namespace Lornetec.Dms.SharePoint.Discovery;

/// <summary>
/// A document library (Drive) returned by one of the discovery adapters. Each Source variant produces values
/// in this exact shape so callers can union, group, and dedupe without source-specific branching.
/// </summary>
public sealed record DiscoveredDrive(
    string DriveId,
    string Name,
    string SiteId,
    DiscoverySource Source,
    Uri? WebUrl = null);
