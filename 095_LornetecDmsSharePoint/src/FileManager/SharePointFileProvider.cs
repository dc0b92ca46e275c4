/*
 * Maps SharePoint and OneDrive content onto the file manager's locator model, where a locator is a
 * list of string segments. In that model, section tags may sit behind an "ACCOUNT|" segment, sites
 * are "SITE|id" segments, drives are "DRIVE|id" segments, and item ids follow. Static helpers
 * build locators and folder or file details from Graph DriveItems. SaveFile and
 * MapLocatorToInputFile pull the drive and item ids out of a locator, choose the account, and
 * block on async service calls. Per-account state is pruned whenever the auth coordinator raises
 * AccountsChanged, which the constructor subscribes to.
 */
using Lornetec.Culture;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.SharePoint.Adapters;
using Lornetec.Dms.SharePoint.Discovery;
using Lornetec.Dms.SharePoint.Resolution;
using Lornetec.FileManager;
using Lornetec.Identity;
using Microsoft.Graph.Models;
using System.Collections.Concurrent;
using DriveItem = Microsoft.Graph.Models.DriveItem;

namespace Lornetec.Dms.SharePoint.FileManager;

public partial class SharePointFileProvider : IFileManagerFileProvider
{
    private readonly ISharePointService sharePointService;
    private readonly ISiteDiscovery siteDiscovery;
    private readonly IOneDriveSyncRootCatalog syncRootCatalog;
    private readonly IAuthCoordinator authCoordinator;
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Keyed by home account id with ordinal comparison; OnAccountsChanged and ForgetAccount remove
    /// entries.
    /// </summary>
    private readonly ConcurrentDictionary<string, ItemLocator> recentSitesByAccount = new(StringComparer.Ordinal);
    /// <summary>
    /// Volatile so that threads calling into the provider concurrently read the latest reference.
    /// </summary>
    private volatile ItemLocator lastLocator;
    /// <summary>
    /// Set to null when its account disappears or is forgotten.
    /// </summary>
    private volatile string activeAccountId;

    /// <summary>
    /// Static, so every provider instance shares one cache.
    /// </summary>
    private static readonly DriveItemCacheService driveItemCache = new();

    internal const string RecentSitesTag = "RECENT_SITES";
    internal const string FollowedSitesTag = "FOLLOWED_SITES";
    internal const string LocalSyncRootsTag = "LOCAL_SYNC_ROOTS";
    internal const string SPEmbeddedContainersTag = "SPE_CONTAINERS";
    internal const string AccountTagPrefix = "ACCOUNT|";

    /// <summary>
    /// Version and the third locator value are dropped; for example ["SITE|a","DRIVE|b"] plus "x"
    /// gives ["SITE|a","DRIVE|b","x"].
    /// </summary>
    private static IItemLocator AppendSegment(IItemLocator parent, string segment) => new ItemLocator(parent.Path.Concat(new[] { segment }).ToList(), null, null);

    internal static bool MatchesSection(IItemLocator locator, string tag)
    {
        var path = locator.Path;
        // ["RECENT_SITES"] yields "RECENT_SITES", and so does ["ACCOUNT|h","RECENT_SITES"].
        // ["SITE|a","DRIVE|b"] yields null because its first segment lacks the account prefix, and
        // paths of three or more segments never match.
        var first = path.Count switch { 1 => path[0], 2 when path[0].StartsWith(AccountTagPrefix, StringComparison.Ordinal) => path[1], _ => null };
        return first == tag;
    }

    private static IItemLocator WithVersion(IItemLocator locator, string versionIdentifier) => new ItemLocator(locator.Path, versionIdentifier, null);

    private static IItemLocator ClearVersion(IItemLocator locator) => new ItemLocator(locator.Path, null, null);

    /// <summary>
    /// A null timestamp gives an empty string; otherwise the round-trip "o" format keeps the
    /// offset.
    /// </summary>
    private static string FormatTimestamp(DateTimeOffset? timestamp)
    {
        if (!timestamp.HasValue)
        {
            return "";
        }
        return timestamp.Value.ToString("o");
    }

    /// <summary>
    /// Only AccountNotInTenant passes the exception's own message through; every other reason gets
    /// the generic sign-in prompt.
    /// </summary>
    private static string GetAuthMessage(AuthRequiredException ex)
    {
        if (ex.Reason != AuthFailureReason.AccountNotInTenant)
        {
            return "Authentication required. Please sign in to SharePoint in Settings.";
        }
        return ex.Message;
    }

    /// <summary>
    /// Builds the root listing with an empty-path locator and one child per account, each a single
    /// "ACCOUNT|"+HomeAccountId segment, so an empty account list yields a root with no children.
    /// </summary>
    private static FolderDetails BuildAccountFolders(IReadOnlyList<AccountInfo> accounts)
    {
        var children = new List<IItemLocator>(accounts.Count);
        foreach (var account in accounts)
        {
            children.Add(new ItemLocator(new List<string> { AccountTagPrefix + account.HomeAccountId }, null, null));
        }
        return new FolderDetails
        {
            Children = children,
            Locator = new ItemLocator(new List<string>(), null, null),
            DisplayName = Settings.Dms_SharePoint_RootName,
            Id = "root",
            ContentModificationRestricted = true,
            ModificationRestricted = true,
            SubKind = null
        };
    }

    /// <summary>
    /// Never interactive and with no parent window; the account preference comes from
    /// ResolveAccountFromLocator, which also receives null when no locator is given.
    /// </summary>
    private static IdentityAuthContext CreateAuthContext(IItemLocator locator = null) => new()
    {
        ParentWindowHandle = IntPtr.Zero,
        AllowInteractive = false,
        PreferredAccountHomeId = ResolveAccountFromLocator(locator)
    };

    /// <summary>
    /// Null or empty ids and ids prefixed "local-sync:" or "spe:" return false; any other id
    /// returns true.
    /// </summary>
    private static bool IsGraphBackedId(string id)
    {
        if (string.IsNullOrEmpty(id))
            return false;
        if (id.StartsWith("local-sync:", StringComparison.Ordinal))
            return false;
        if (id.StartsWith("spe:", StringComparison.Ordinal))
            return false;
        return true;
    }

    /// <summary>
    /// Site folders are marked read-only for both content and the folder itself.
    /// </summary>
    private static FolderDetails MakeSiteFolder(IItemLocator locator, string siteId, string name) => new()
    {
        Kind = EFolderDetailsKind.Folder,
        Id = $"SITE|{siteId}",
        DisplayName = name,
        Locator = locator,
        SubKind = null,
        ContentModificationRestricted = true,
        ModificationRestricted = true
    };

    /// <summary>
    /// A null list gives false; otherwise true when any permission satisfies
    /// IsWritableOrOwnerPermission.
    /// </summary>
    private static bool HasSharingLink(List<Permission> permissions)
    {
        if (permissions is null)
            return false;
        return permissions.Any(IsWritableOrOwnerPermission);
    }

    /// <summary>
    /// Returns FolderDetails when item.Folder is set and FileDetails otherwise, with the locator
    /// being the parent plus item.Id. A missing size becomes 0 and missing user names become
    /// "Unknown".
    /// </summary>
    private static object ToItemDetails(DriveItem item, IItemLocator parent)
    {
        var locator = AppendSegment(parent, item.Id);
        if (item.Folder is not null)
        {
            return new FolderDetails
            {
                Id = item.Id,
                DisplayName = item.Name,
                Locator = locator,
                Created = FormatTimestamp(item.CreatedDateTime),
                Modified = FormatTimestamp(item.LastModifiedDateTime),
                CreatedByName = item.CreatedBy?.User?.DisplayName ?? "Unknown",
                ModifiedByName = item.LastModifiedBy?.User?.DisplayName ?? "Unknown",
                ModificationRestricted = true,
                ContentModificationRestricted = true
            };
        }
        return new FileDetails
        {
            Id = item.Id,
            DisplayName = item.Name,
            Locator = locator,
            Created = FormatTimestamp(item.CreatedDateTime),
            Modified = FormatTimestamp(item.LastModifiedDateTime),
            Bytes = item.Size.GetValueOrDefault(),
            CreatedByName = item.CreatedBy?.User?.DisplayName ?? "Unknown",
            ModifiedByName = item.LastModifiedBy?.User?.DisplayName ?? "Unknown"
        };
    }

    public SharePointFileProvider(ISharePointService sharePointService, ISiteDiscovery discovery, IOneDriveSyncRootCatalog syncRoots, IAuthCoordinator auth)
    {
        this.sharePointService = sharePointService;
        this.siteDiscovery = discovery;
        this.syncRootCatalog = syncRoots;
        this.authCoordinator = auth;
        // From construction on, account changes reported by the coordinator prune this instance's
        // per-account state.
        this.authCoordinator.AccountsChanged += OnAccountsChanged;
    }

    private void OnAccountsChanged(object sender, AccountsChangedEventArgs args)
    {
        // Account ids still present after the change; any stored key not in this set is dropped.
        var known = new HashSet<string>(args.Accounts.Select(a => a.HomeAccountId), StringComparer.Ordinal);
        // Keys are copied first so removal runs over a fixed list.
        foreach (var key in recentSitesByAccount.Keys.ToList())
        {
            if (!known.Contains(key))
            {
                recentSitesByAccount.TryRemove(key, out _);
            }
        }
        // Reads the volatile field once so the null check and the lookup see the same value.
        var root = activeAccountId;
        if (root is not null && !known.Contains(root))
        {
            activeAccountId = null;
        }
    }

    /// <summary>
    /// Drops one account's recent sites and clears the active account only if it is the same id
    /// (ordinal match).
    /// </summary>
    public void ForgetAccount(string homeAccountId)
    {
        recentSitesByAccount.TryRemove(homeAccountId, out _);
        if (string.Equals(activeAccountId, homeAccountId, StringComparison.Ordinal))
        {
            activeAccountId = null;
        }
    }

    /// <summary>
    /// Accepts only "from=N" with N ≥ 0: "from=40" gives 40, and null or empty gives 0. Inputs such
    /// as "from=-5" or "page=2" log a warning and restart at 0.
    /// </summary>
    private static int ParsePageToken(string pageToken)
    {
        if (string.IsNullOrEmpty(pageToken))
            return 0;
        if (pageToken.StartsWith("from=", StringComparison.Ordinal)
            && int.TryParse(pageToken.AsSpan("from=".Length), out var from)
            && from >= 0)
            return from;
        log.Warn($"Ignoring malformed search pageToken '{pageToken}'; restarting from 0.");
        return 0;
    }

    private static string GetSiteId(IItemLocator locator)
    {
        // Takes the last segment accepted by IsSitePart and returns the text after its first '|':
        // "SITE|abc" gives "abc".
        var siteSegment = locator.Path.LastOrDefault(IsSitePart);
        if (string.IsNullOrEmpty(siteSegment))
            throw new InvalidOperationException("SharePoint locator is missing a SITE| segment: " + string.Join("/", locator.Path));
        return siteSegment.Split('|')[1];
    }

    private static string GetDriveId(IItemLocator locator)
    {
        var driveSegment = locator.Path.LastOrDefault(IsDrivePart);
        if (string.IsNullOrEmpty(driveSegment))
            throw new InvalidOperationException("SharePoint locator is missing a DRIVE| segment: " + string.Join("/", locator.Path));
        return driveSegment.Split('|')[1];
    }

    /// <summary>
    /// When the path ends at the drive segment, the drive id doubles as the item id:
    /// ["SITE|s","DRIVE|d"] gives (d,d), while ["SITE|s","DRIVE|d","f1"] gives (d,f1). A missing
    /// drive segment throws.
    /// </summary>
    private static (string DriveId, string ItemId) GetDriveAndItemIds(IItemLocator locator)
    {
        var driveSegment = locator.Path.LastOrDefault(IsDrivePart);
        var last = locator.Path.LastOrDefault();
        if (string.IsNullOrEmpty(driveSegment))
            throw new InvalidOperationException("SharePoint locator is missing a DRIVE| segment: " + string.Join("/", locator.Path));
        var driveId = driveSegment.Split('|')[1];
        if (driveSegment == last)
            return (driveId, driveId);
        return (driveId, last);
    }

    private static bool IsPlainItem(IItemLocator locator)
    {
        // An empty path gives "", which counts as a plain item.
        var last = locator.Path.LastOrDefault() ?? string.Empty;
        return !last.StartsWith("SITE|") && !last.StartsWith("DRIVE|");
    }

    public void SaveFile(IItemLocator destinationFolder, string localPath, string name)
    {
        log.Info("Saving file to " + string.Join("/", destinationFolder.Path) + " with name: " + name);
        // The account is resolved before RememberAccountFromLocator runs, so the upload uses the
        // account derived from the locator as it stands.
        var accountId = ResolveAccountFromLocator(destinationFolder);
        RememberAccountFromLocator(destinationFolder);
        var (driveId, itemId) = GetDriveAndItemIds(destinationFolder);
        // Blocks on the upload; any result that is not a SharePointFailure is treated as success.
        var failure = sharePointService.UploadFile(driveId, itemId, localPath, name, accountId).ConfigureAwait(false).GetAwaiter().GetResult() as SharePointFailure;
        if (failure is not null)
        {
            log.Error("Error saving file: " + failure.ErrorMessage);
            // The service's message is rethrown as SharePointServiceException with no inner
            // exception.
            throw new SharePointServiceException(failure.ErrorMessage, null);
        }
    }

    public IInputFile MapLocatorToInputFile(IItemLocator locator)
    {
        // The thread id is logged at entry and exit to trace which thread performs the blocking
        // resolve.
        var threadId = Thread.CurrentThread.ManagedThreadId;
        log.Info($"[ENTER] MapLocatorToInputFile, ThreadId={threadId}");
        var accountId = ResolveAccountFromLocator(locator);
        RememberAccountFromLocator(locator);
        var (driveId, itemId) = GetDriveAndItemIds(locator);
        log.Info($"Calling ResolveFromDriveIds for drive={driveId}, item={itemId}, ThreadId={threadId}");
        // Passes the locator's version identifier so that a specific version can be resolved; the
        // call blocks until the service returns.
        SharePointFileDescriptor descriptor = sharePointService.ResolveFromDriveIds(driveId, itemId, locator.VersionIdentifier, accountId).ConfigureAwait(false).GetAwaiter().GetResult();
        // A null descriptor is the service's only failure signal here, so it is turned into an
        // exception instead of being returned.
        if (descriptor is null)
        {
            throw new InvalidOperationException($"SharePoint resolve failed for drive={driveId} item={itemId}: "
                + "the service returned no result (possible auth failure, throttling, network error, or wrong-account routing). Check the SharePoint integration log.");
        }
        log.Info($"[EXIT] MapLocatorToInputFile completed successfully, ThreadId={threadId}");
        return descriptor;
    }
}
