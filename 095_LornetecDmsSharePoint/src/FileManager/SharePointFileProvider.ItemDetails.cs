/*
 * Turns a file-manager item locator into a folder or item result for SharePoint browsing, or into
 * a FailureResult. The account named in the locator is recorded and resolved first. A bare root
 * request with several signed-in accounts returns account folders without ever creating a Graph
 * client. Every other request gets a Graph client and is routed by the shape of its path: a
 * search, the root, an account root, one of four virtual site sections, a plain item, or the last
 * SITE, DRIVE or SPE segment. Authentication, Graph and other exceptions are all turned into
 * FailureResult status codes instead of being rethrown.
 */
using Lornetec.Culture;
using Lornetec.Dms.SharePoint.Discovery;
using Lornetec.Dms.SharePoint.Resolution;
using Lornetec.FileManager;
using Lornetec.Identity;
using Microsoft.Graph;
using Microsoft.Graph.Models.ODataErrors;

namespace Lornetec.Dms.SharePoint.FileManager;

/// <summary>
/// File provider for browsing SharePoint document libraries using Microsoft Graph API.
/// Hierarchy: Account → Site → Library (Drive) → Folders/Files
/// </summary>
public partial class SharePointFileProvider : IFileManagerFileProvider
{
    public async Task<IFileManagerResult> GetItemDetails(IItemLocator locator)
    {
        log.Info($"Getting item details for locator: {string.Join("/", locator.Path)}");

        // The account is remembered before it is resolved. authAccount may be null, and it is only
        // passed on to GetGraphClient below.
        RememberAccountFromLocator(locator);
        string? authAccount = ResolveAccountFromLocator(locator);

        try
        {
            IReadOnlyList<AccountInfo>? accounts = null;
            // Accounts are fetched only for a plain root request with no search, so accounts stays
            // null on every other path, including when it reaches GetRootFolderDetailsAsync. With
            // more than one account, the root shows one folder per account and activeAccountId is
            // cleared. With zero or one account, execution continues to the Graph client.
            if (locator.Path.Count == 0 && locator.SearchQuery == null)
            {
                accounts = await authCoordinator.GetAccountsAsync(default).ConfigureAwait(false);
                if (accounts.Count > 1)
                {
                    activeAccountId = null;
                    return new SuccessResult(BuildAccountFolders(accounts));
                }
            }

            using GraphServiceClient? graphClient = await sharePointService.GetGraphClient(false, false, authAccount);
            // A missing client becomes a 401 result here rather than an exception, so none of the
            // branches below ever runs without a client.
            if (graphClient == null)
            {
                log.Error("GraphClient is null - authentication should have been done before opening file manager");
                return new FailureResult(401, "SharePoint authentication not available");
            }

            // Check if this is a search request
            if (locator.SearchQuery != null)
            {
                return await GetItemDetailsAsync(locator, graphClient);
            }

            // An empty path only reaches this point when there is no search and at most one
            // account, because the multi-account case already returned above.
            if (locator.Path.Count == 0)
            {
                return new SuccessResult(await GetRootFolderDetailsAsync(graphClient, accounts, locator));
            }

            // A single segment that starts with AccountTagPrefix, compared ordinally, is treated
            // as the root of that account.
            if (locator.Path.Count == 1 && locator.Path[0].StartsWith(AccountTagPrefix, StringComparison.Ordinal))
            {
                return new SuccessResult(await GetRootFolderDetails(graphClient, locator)
                    .ConfigureAwait(false));
            }

            // Virtual "Recent sites" section.
            if (MatchesSection(locator, RecentSitesTag))
            {
                log.Info("Fetching recent sites via ISiteDiscovery...");
                // Each recent site becomes a child locator made of the section prefix plus a
                // "SITE|id" segment. "SITE" is one of the keys the final switch routes on.
                List<(string SiteId, string DisplayName)> recent = await GetSiteDisplayInfoAsync(locator, DiscoverySource.Recent, default);

                IReadOnlyList<string> recentPrefix = SectionPrefixSegments(locator);
                List<IItemLocator> recentChildren = new();
                List<object> recentPreview = new();
                // Children and ChildrenPreview are appended in step, so entry i of one describes
                // the same site as entry i of the other.
                foreach ((string siteId, string displayName) in recent)
                {
                    IItemLocator childLocator = new ItemLocator(ExtendPrefix(recentPrefix, $"SITE|{siteId}"));
                    recentChildren.Add(childLocator);
                    recentPreview.Add(MakeSiteFolder(childLocator, siteId, displayName));
                }

                // The virtual section is read-only, and its search is flagged Local. SubKind
                // Recent marks it for the file manager.
                return new SuccessResult(new FolderDetails
                {
                    Id = RecentSitesTag,
                    DisplayName = Settings.Dms_SharePoint_Section_Recent,
                    Locator = locator,
                    Children = recentChildren,
                    ChildrenPreview = recentPreview,
                    ModificationRestricted = true,
                    SubKind = EFolderDetailsSubKind.Recent,
                    SearchMode = EFolderDetailsSearchMode.Local
                });
            }

            // Virtual "Followed sites" section.
            if (MatchesSection(locator, FollowedSitesTag))
            {
                log.Info("Fetching followed sites via ISiteDiscovery...");
                // Same construction as the recent section, but the sites come from the
                // followed-or-joined source and the section is marked Bookmarked.
                List<(string SiteId, string DisplayName)> followed = await GetSiteDisplayInfoAsync(locator, DiscoverySource.FollowedOrJoined, default);

                IReadOnlyList<string> followedPrefix = SectionPrefixSegments(locator);
                List<IItemLocator> followedChildren = new();
                List<object> followedPreview = new();
                foreach ((string siteId, string displayName) in followed)
                {
                    IItemLocator childLocator = new ItemLocator(ExtendPrefix(followedPrefix, $"SITE|{siteId}"));
                    followedChildren.Add(childLocator);
                    followedPreview.Add(MakeSiteFolder(childLocator, siteId, displayName));
                }

                return new SuccessResult(new FolderDetails
                {
                    Id = FollowedSitesTag,
                    DisplayName = Settings.Dms_SharePoint_Section_Followed,
                    Locator = locator,
                    Children = followedChildren,
                    ChildrenPreview = followedPreview,
                    ModificationRestricted = true,
                    SubKind = EFolderDetailsSubKind.Bookmarked,
                    SearchMode = EFolderDetailsSearchMode.Local
                });
            }

            // Virtual "Locally synced" section: sites whose libraries are synced to this machine.
            if (MatchesSection(locator, LocalSyncRootsTag))
            {
                log.Info("Fetching locally-synced libraries via ISiteDiscovery...");
                IdentityAuthContext syncCtx = CreateAuthContext(locator);
                SiteDiscoveryOptions syncOptions = new();
                IReadOnlyList<string> syncPrefix = SectionPrefixSegments(locator);
                List<IItemLocator> syncChildren = new();
                List<object> syncPreview = new();

                // Discovered sites are consumed as a stream. Each site's web URL must resolve to a
                // Graph site id to become a child, so the section can list fewer sites than were
                // discovered.
                await foreach (DiscoveredSite site in siteDiscovery.StreamSitesAsync(
                    syncOptions,
                    DiscoverySource.LocalSyncRoot,
                    syncCtx,
                    default))
                {
                    string? siteId = await TryResolveSiteIdByUrlAsync(site.WebUrl, graphClient);
                    if (siteId == null)
                    {
                        // Unresolvable sites are dropped without logging and without a placeholder
                        // entry.
                        continue;
                    }

                    IItemLocator syncChildLocator = new ItemLocator(ExtendPrefix(syncPrefix, $"SITE|{siteId}"));
                    syncChildren.Add(syncChildLocator);
                    syncPreview.Add(MakeSiteFolder(syncChildLocator, siteId, site.DisplayName));
                }

                return new SuccessResult(new FolderDetails
                {
                    Id = LocalSyncRootsTag,
                    DisplayName = Settings.Dms_SharePoint_Section_LocallySynced,
                    Locator = locator,
                    Children = syncChildren,
                    ChildrenPreview = syncPreview,
                    ModificationRestricted = true,
                    SubKind = EFolderDetailsSubKind.LocallySynced,
                    SearchMode = EFolderDetailsSearchMode.Local
                });
            }

            // Virtual "SharePoint Embedded container" section.
            if (MatchesSection(locator, SPEmbeddedContainersTag))
            {
                log.Info("Fetching SharePoint Embedded containers via ISiteDiscovery...");
                IdentityAuthContext speCtx = CreateAuthContext(locator);
                // SharePoint Embedded results are only requested here, through
                // IncludeSharePointEmbedded, and none of the other sections sets it.
                SiteDiscoveryOptions speOptions = new() { IncludeSharePointEmbedded = true };
                IReadOnlyList<string> spePrefix = SectionPrefixSegments(locator);
                List<IItemLocator> speChildren = new();
                List<object> spePreview = new();

                await foreach (DiscoveredSite site in siteDiscovery.StreamSitesAsync(
                    speOptions,
                    DiscoverySource.SharePointEmbeddedContainers,
                    speCtx,
                    default))
                {
                    // A leading "spe:" marker is stripped to get the drive id. For example,
                    // "spe:b!x9" becomes "b!x9" and the child segment becomes "SPE|b!x9". Ids
                    // without the marker are used unchanged.
                    string speDriveId = site.SiteId.StartsWith("spe:", StringComparison.Ordinal)
                        ? site.SiteId.Substring("spe:".Length)
                        : site.SiteId;
                    IItemLocator childLocator = new ItemLocator(ExtendPrefix(spePrefix, $"SPE|{speDriveId}"));
                    speChildren.Add(childLocator);
                    string containerId = $"SPE|{speDriveId}";
                    // The preview entry is a Container folder whose content and the folder itself
                    // are both marked as not modifiable. Its Id equals the locator segment.
                    spePreview.Add(new FolderDetails
                    {
                        Kind = EFolderDetailsKind.Folder,
                        Id = containerId,
                        DisplayName = site.DisplayName,
                        Locator = childLocator,
                        SubKind = EFolderDetailsSubKind.Container,
                        ContentModificationRestricted = true,
                        ModificationRestricted = true
                    });
                }

                return new SuccessResult(new FolderDetails
                {
                    Id = SPEmbeddedContainersTag,
                    DisplayName = Settings.Dms_SharePoint_Section_Embedded,
                    Locator = locator,
                    Children = speChildren,
                    ChildrenPreview = spePreview,
                    ModificationRestricted = true,
                    SubKind = EFolderDetailsSubKind.Container,
                    SearchMode = EFolderDetailsSearchMode.Local
                });
            }

            // Plain items are handed to the overload that takes the Graph client, and that result
            // is returned as is.
            if (IsPlainItem(locator))
            {
                object locatorItem = await GetItemDetails(graphClient, locator);
                return new SuccessResult(locatorItem);
            }

            // The folder kind comes from the last segment that contains '|'. For example, ["ACC…",
            // "SITE|42", "Docs"] gives "SITE|42", which splits to ["SITE", "42"]. If no segment
            // contains '|', the empty string splits to [""], which reaches the default case.
            string[] currentFolderPathTranche = (locator.Path.LastOrDefault(segment => segment.Contains('|')) ?? string.Empty).Split('|');
            switch (currentFolderPathTranche[0])
            {
                case "SITE":
                    {
                        FolderDetails folder = await GetChildrenAsync(locator, graphClient);
                        return new SuccessResult(folder);
                    }
                case "DRIVE":
                    {
                        FolderDetails folder = await GetDriveFolderDetails(locator, graphClient);
                        return new SuccessResult(folder);
                    }
                case "SPE":
                    {
                        // Unlike the SITE and DRIVE handlers, the SPE handler also receives the
                        // whole split segment, with the kind at index 0 and the id after it.
                        FolderDetails folder = await GetSpeContainerRootFolderDetailsAsync(graphClient, locator, currentFolderPathTranche);
                        return new SuccessResult(folder);
                    }
                default:
                    // This exception is not returned directly. The general catch below turns it
                    // into a 500 result that carries this message.
                    throw new InvalidOperationException("Invalid path prefix encountered.");
            }
        }
        catch (AuthRequiredException ex)
        {
            // Authentication failures raised anywhere in the routing become a 401 whose text comes
            // from GetAuthMessage.
            log.Error($"SharePoint auth not available: {ex.Reason} {ex.Message}", ex);
            return new FailureResult(401, GetAuthMessage(ex));
        }
        catch (ODataError graphODataError)
        {
            log.Error($"Graph API error {graphODataError.ResponseStatusCode}: {graphODataError.Message}", graphODataError);

            // 401, 403, 404 and 429 get fixed user-facing texts. Any other code keeps the Graph
            // message: for example, 502 stays 502, while a code of 0 or below becomes 500.
            FailureResult failureResult = graphODataError.ResponseStatusCode switch
            {
                401 => new FailureResult(401, "Authentication required. Please sign in to SharePoint in Settings."),
                403 => new FailureResult(403, "Access denied. Your account does not have permission to view this location."),
                404 => new FailureResult(404, "The requested item was not found."),
                429 => new FailureResult(429, "SharePoint is throttling requests. Please try again in a moment."),
                _ => new FailureResult(graphODataError.ResponseStatusCode > 0 ? graphODataError.ResponseStatusCode : 500, graphODataError.Message)
            };
            return failureResult;
        }
        catch (ServiceException graphServiceException)
        {
            // Service exceptions that are not Graph OData errors lose their detail in the result
            // and always report 500 with a generic text. The full exception is still logged.
            log.Error($"Graph API service exception: {graphServiceException.Message}", graphServiceException);
            return new FailureResult(500, "Service unavailable. Please try again later.");
        }
        catch (Exception ex)
        {
            // Everything else, including the invalid-prefix exception above, is reported as 500
            // carrying the exception's own message.
            log.Error($"Unexpected error getting item details: {ex.Message}", ex);
            return new FailureResult(500, ex.Message);
        }
    }
}
