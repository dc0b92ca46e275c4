using Lornetec.Dms.InputFile;
using Lornetec.Dms.SharePoint;
using Lornetec.Dms.SharePoint.Adapters;
using Lornetec.FileManager;
using Lornetec.Utilities.NetStandard.Extensions;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using System.Text.RegularExpressions;

namespace Lornetec.Dms.SharePoint.FileManager;

/// <summary>
/// Implements <see cref="IFileManagerFileProvider"/> for the File Manager to access user-selected SharePoint documents and folders.
/// </summary>
/// <remarks>
/// Path structure: [account] → [siteName] → [driveName] → [?missing] → itemIdFileName
/// Example: ACCOUNT|&lt;homeAccountId&gt;|SITE|&lt;siteName&gt;|DRIVE|&lt;driveName&gt;[|MISSING]|&lt;itemId&gt;
/// </remarks>
public partial class SharePointFileProvider : IFileManagerFileProvider
{
    public IItemLocator? MapInputFileToLocator(IInputFile inputFile)
    {
        log.Info($"Mapping input file to locator for file from source: {inputFile.Source}");

        if (inputFile.Source != FileSource.SharePoint)
        {
            throw new InvalidOperationException("Input file is not from SharePoint.");
        }

        SharePointFileDescriptor descriptor = (SharePointFileDescriptor)inputFile;
        // descriptor's owning account id is asserted non-null. An empty value only leaves out the
        // ACCOUNT element.
        string homeAccountId = descriptor.OwningHomeAccountId!;
        (string? siteName, string driveName, string itemId) = sharePointService.GetDriveItemPathDetails(descriptor, homeAccountId).ConfigureAwait(false).GetAwaiter().GetResult();

        List<string> path = new List<string>();
        if (!string.IsNullOrEmpty(homeAccountId))
        {
            path.Add(AccountTagPrefix + homeAccountId);
        }

        if (siteName is not null)
        {
            path.Add($"SITE|{siteName}");
        }

        path.Add($"DRIVE|{driveName}");
        // The MISSING marker tells ResolveMissingElementsOfLocatorPath to rebuild the path from
        // these elements instead of querying Graph. Without a SITE element, though, its pattern
        // will not match.
        path.Add("MISSING");
        path.Add(itemId);
        return new ItemLocator(path);
    }

    public IItemLocator? GetLastLocation()
    {
        // With no account remembered, a single shared lastLocator is used. Otherwise each account
        // has its own entry, and an unseen account yields null.
        if (activeAccountId is null)
        {
            return lastLocator;
        }

        return recentSitesByAccount.TryGetValue(activeAccountId, out ItemLocator? location) ? location : null;
    }

    public void SetLastLocation(IItemLocator locator)
    {
        // Locators of other implementations are ignored silently, since only ItemLocator is
        // stored.
        if (locator is not ItemLocator itemLocator)
        {
            return;
        }

        if (activeAccountId is null)
        {
            lastLocator = itemLocator;
        }
        else
        {
            recentSitesByAccount[activeAccountId] = itemLocator;
        }
    }

    private void RememberAccountFromLocator(IItemLocator locator)
    {
        string? accountId = ResolveAccountFromLocator(locator);
        // A locator without an account element keeps the previously active account, not clearing
        // it.
        if (accountId is null)
        {
            return;
        }

        activeAccountId = accountId;
    }

    /// <summary>
    /// Extracts the owning account id from a locator's leading <c>ACCOUNT|id</c>
    /// path element, or <c>null</c> when the locator carries none.
    /// </summary>
    internal static string? ResolveAccountFromLocator(IItemLocator? locator)
    {
        if (locator?.Path is null || locator.Path.Count == 0)
        {
            return null;
        }

        string path = locator.Path[0];
        // The prefix match is ordinal and case-sensitive, and it only checks the first element.
        return path.StartsWith(AccountTagPrefix, StringComparison.Ordinal)
            ? path.Substring(AccountTagPrefix.Length)
            : null;
    }

    /// <summary>
    /// The locator's path elements minus its final element.
    /// </summary>
    internal static IReadOnlyList<string> SectionPrefixSegments(IItemLocator locator)
    {
        List<string>? path = locator.Path;
        // A path of zero or one element has no prefix and yields an empty array, never null.
        if (path is null || path.Count <= 1)
        {
            return Array.Empty<string>();
        }

        List<string> prefix = new List<string>(path.Count - 1);
        for (int i = 0; i < path.Count - 1; i++)
        {
            prefix.Add(path[i]);
        }

        return prefix;
    }

    /// <summary>
    /// Returns a new list holding <paramref name="prefix"/> followed by <paramref name="segment"/>.
    /// </summary>
    internal static List<string> ExtendPrefix(IReadOnlyList<string> prefix, string segment)
    {
        List<string> extended = new List<string>(prefix.Count + 1);
        extended.AddRange(prefix);
        extended.Add(segment);
        return extended;
    }

    private static string? GetSiteIdFromLocator(ItemLocator locator)
    {
        foreach (string segment in locator.Path)
        {
            if (segment.StartsWith("SITE|", StringComparison.Ordinal))
            {
                // Only the text between the first and second bar is returned. A later bar inside
                // the name would cut it short.
                string[] parts = segment.Split('|');
                return parts.Length > 1 ? parts[1] : null;
            }
        }
        return null;
    }

    // another version of CreateFolderItem (SharePointFileProvider.RootFolderAndCreateFolder.cs), RenameItem (.RenameResolveAndSiteSearch.cs) and DeleteItem (.DeleteAndSiteEnumeration.cs),
    // the copies built: these act on the locator's drive through AcquireDefaultTokenAsync,
    // FileManagerResult and ProcessParentReference, which are declared nowhere
#if OTHER_VERSION_OF_SHAREPOINTFILEPROVIDER_ITEM_COMMANDS
    public async Task<IFileManagerResult> CreateFolderItem(IItemLocator? destinationFolder, string name)
    {
        log.Info($"Creating folder item '{name}' at destination folder: {destinationFolder}");
        GraphServiceClient client = (await sharePointService.AcquireDefaultTokenAsync()).graphServiceClient;
        // The folder is created in the destination's drive, under its item or, when the destination
        // is the drive itself, under the drive root.
        (string driveId, string parentItemId) = GetDriveAndItemIds(destinationFolder!);
        var requestBody = new DriveItem
        {
            Name = name,
            Folder = new Folder()
        };
        var createdFolder = await client.Drives[driveId].Items[driveId == parentItemId ? "root" : parentItemId].Children.PostAsync(requestBody);
        if (createdFolder == null)
        {
            return FileManagerResult.Failure("Hodnota createdFolder je null, složku se nepodařilo aktualizovat return Locator for new folder");
        }
        // The new locator has two elements: the processed parent reference and the new item id. It
        // carries no ACCOUNT, SITE or DRIVE elements.
        ItemLocator folderLocator = new ItemLocator(new List<string>
        {
            createdFolder.ParentReference!.ProcessParentReference()!,
            createdFolder.Id!
        }, (string?)null, (string?)null);
        return FileManagerResult.Success(folderLocator);
    }

    public async Task<IFileManagerResult> RenameItem(IItemLocator? locator, string name)
    {
        log.Info($"Renaming item at locator: {locator} to new name '{name}'");
        ItemLocator itemLocator = (ItemLocator)locator!;
        GraphServiceClient client = (await sharePointService.AcquireDefaultTokenAsync()).graphServiceClient;
        // The item is addressed in the drive named by the locator's DRIVE element.
        (string driveId, string itemId) = GetDriveAndItemIds(itemLocator);
        DriveItem? pr = await client.Drives[driveId].Items[itemId].PatchAsync(new DriveItem { Name = name });
        if (pr != null)
        {
            return FileManagerResult.Success();
        }
        return FileManagerResult.Failure("Příprava na přejmenování");
    }

    public async Task<IFileManagerResult> DeleteItem(IItemLocator? locator)
    {
        log.Info($"Deleting item at locator: {locator}");
        GraphServiceClient client = (await sharePointService.AcquireDefaultTokenAsync()).graphServiceClient;
        (string driveId, string itemId) = GetDriveAndItemIds((ItemLocator)locator!);
        // A failed delete surfaces as an exception from the Graph call. Success is returned only
        // after it completes.
        await client.Drives[driveId].Items[itemId].DeleteAsync();
        return FileManagerResult.Success();
    }
#endif

    public async Task<IFileManagerResult> GetParentLocator(IItemLocator? locator)
    {
        ItemLocator itemLocator = (ItemLocator)locator!;
        log.Info($"Getting parent locator for locator: {locator}");
        if (itemLocator.Path.Count != 0)
        {
            // This drops two elements, not one. For a 4-element path, the parent keeps elements 0
            // and 1. A 1-element path gives Take(-1), which is an empty locator.
            ItemLocator parentLocator = new ItemLocator(itemLocator.Path.Take(itemLocator.Path.Count - 2).ToList());
            return new SuccessResult(parentLocator);
        }

        return new SuccessResult(null);
    }

    // repeat of ResolveMissingElementsOfLocatorPath in SharePointFileProvider.RenameResolveAndSiteSearch.cs (the copy built: it
    // walks the parent chain through the drive-item cache; this one calls service members declared nowhere)
#if REPEAT_OF_RESOLVE_MISSING_ELEMENTS_OF_LOCATOR_PATH
    public async Task<IItemLocator?> ResolveMissingElementsOfLocatorPath(IItemLocator locator)
    {
        ItemLocator itemLocator = (ItemLocator)locator!;

        // The cast runs before the null check, so a locator of another type throws there rather
        // than returning.
        if (itemLocator == null || itemLocator.Path.Count <= 1)
        {
            return itemLocator;
        }

        if (itemLocator.Path.Contains("MISSING"))
        {
            // Only locators that contain MISSING are parsed here. The joined path has to read
            // SITE|…|DRIVE|…|MISSING|id, with an optional ACCOUNT|id ahead of it. A path with no
            // SITE element fails this match and falls through to the Graph lookup below.
            Regex regex = new Regex(@"^(ACCOUNT\|(?<accountId>.+?)\|)?SITE\|(?<siteName>.+?)\|DRIVE\|(?<driveName>.+?)\|MISSING\|(?<targetItemId>.+)$");
            Match match = regex.Match(string.Join("|", itemLocator.Path));
            if (match.Success)
            {
                string accountId = match.Groups["accountId"].Value;
                string siteName = match.Groups["siteName"].Value;
                string driveName = match.Groups["driveName"].Value;
                string targetItemId = match.Groups["targetItemId"].Value;
                log.Info($"Resolving missing elements from path, account: {accountId}, site: {siteName}, drive: {driveName}, targetItemId: {targetItemId}");

                if (string.IsNullOrEmpty(accountId))
                {
                    string pdriveName = match.Groups["driveName"].Value;
                    string torn = pdriveName;
                    // The drive name loses a leading run of capitals, digits and underscores that
                    // comes before a capitalised word, only when at least 10 characters remain.
                    // For example "AB1Documents2024" becomes "Documents2024", while "ABshort" and
                    // "Documents2024" keep their names.
                    Regex allCapsSuffix = new Regex(@"^(?<prefix>[A-Z0-9_]+)(?<real>[A-Z][a-z].*)$");
                    Match suffix = allCapsSuffix.Match(torn);
                    if (suffix.Success && suffix.Groups["real"].Value.Length >= 10)
                    {
                        driveName = suffix.Groups["real"].Value;
                    }
                }
                else
                {
                    // When an account is present, the item id is kept as matched.
                    // Empty account and site groups still yield ACCOUNT| and SITE| elements with
                    // nothing after the bar.
                    targetItemId = match.Groups["targetItemId"].Value;
                }

                // An empty siteName leaves out the SITE element. The account element is always
                // written here, even when it is empty.
                IItemLocator resolvedLocator = string.IsNullOrEmpty(siteName)
                    ? new ItemLocator(new List<string> { $"ACCOUNT|{accountId}", $"DRIVE|{driveName}", targetItemId })
                    : new ItemLocator(new List<string> { $"ACCOUNT|{accountId}", $"SITE|{siteName}", $"DRIVE|{driveName}", targetItemId });

                return resolvedLocator;
            }
        }

        GraphServiceClient client = (await sharePointService.AcquireDefaultTokenAsync()).graphServiceClient;

        string? ownerAccountId = ResolveAccountFromLocator(itemLocator);

        string? fallbackDrive = null;
        int accountMissing;
        if (string.IsNullOrEmpty(ownerAccountId))
        {
            fallbackDrive = null;
            accountMissing = 0;
        }
        else
        {
            // ResolveSite is awaited synchronously. A null result only gets logged, because
            // fallbackDrive stays null on every path.
            accountMissing = (ResolveSite(itemLocator, client, ownerAccountId).GetAwaiter().GetResult() == null ? 1 : 0);
        }
        if (accountMissing != 0)
        {
            log.Info($"Account #{ownerAccountId} not found in installation. Resolving via locator reconstruction.");
            fallbackDrive = null;
        }
        // A SITE element makes the drive come from DiscoverOrGetDrive. Without one, the drive is
        // the text after the first DRIVE| element. With neither, the result is null.
        string? siteId = GetSiteIdFromLocator(itemLocator);
        string? drivePath;
        if (siteId != null)
        {
            drivePath = await DiscoverOrGetDrive(client, ownerAccountId, siteId);
        }
        else
        {
            string? driveElement = itemLocator.Path.FirstOrDefault((string p) => p.StartsWith("DRIVE|"));
            if (driveElement != null)
            {
                drivePath = driveElement!.Split('|')[1];
            }
            else if (fallbackDrive != null)
            {
                drivePath = fallbackDrive;
            }
            else
            {
                return null;
            }
        }
        string shareUrl;
        try
        {
            if (ownerAccountId != null)
            {
                shareUrl = await sharePointService.BulidDriveItemUrl(itemLocator, ownerAccountId, drivePath);
            }
            else
            {
                shareUrl = sharePointService.BulidDriveItemUrlFromLocatorVariant(itemLocator, drivePath);
            }
        }
        catch (Exception ex) when (ex is FormatException or KeyNotFoundException)
        {
            log.Warn($"Stale locator {itemLocator} no longer resolvable ({ex.GetType().Name}: {ex.Message}) — returning null for discoverable fallback.");
            return null;
        }
        int found;
        DriveItem? sharedItem;
        try
        {
            sharedItem = (await client.Shares[shareUrl].DriveItem.GetAsync());
            found = ((sharedItem != null) ? 1 : 0);
        }
        catch (Microsoft.Graph.Models.ODataErrors.ODataError notFound) when (notFound.ResponseStatusCode == 404)
        {
            log.Warn($"Stale locator {itemLocator} no longer resolvable (404) — {shareUrl}");
            found = 0;
            sharedItem = null;
        }
        if (found == 0)
        {
            return null;
        }
        // This starts as an empty list. Elements are appended in the same ACCOUNT, SITE, DRIVE,
        // item order that MapInputFileToLocator uses.
        List<string> resolvedPath = new List<string>((IEnumerable<string>)new List<string>());
        if (!string.IsNullOrEmpty(ownerAccountId))
        {
            resolvedPath.Add("ACCOUNT|" + ownerAccountId);
        }
        if (siteId != null)
        {
            // siteId comes from the SITE element as written, so it is whatever text that element
            // held and may be a site name.
            resolvedPath.Add("SITE|" + siteId);
        }
        resolvedPath.Add("DRIVE|" + drivePath);
        // The rebuilt path keeps only the original final element as the item id. Any MISSING
        // marker or intermediate elements are dropped.
        resolvedPath.Add(itemLocator.Path.Last());
        ItemLocator result = new ItemLocator(resolvedPath);
        log.Info($"ResolveMissingElementsOfLocatorPath complete: {result}");
        return result;
    }
#endif

    private static IItemLocator CreateLocator(string segment, ref FolderSectionState state)
    {
        // The segment is appended to a copy of state.Names, so each entry locator is independent
        // of later changes to Names.
        return new ItemLocator(new List<string>(state.Names) { segment });
    }

    private static void AddFolderEntry(string segment, string displayName, EFolderDetailsSubKind subKind, ref FolderSectionState state)
    {
        IItemLocator entryLocator = CreateLocator(segment, ref state);
        state.Locators.Add(entryLocator);
        // Entries are always marked read-only for content and metadata.
        state.Values.Add(new FolderDetails
        {
            Kind = EFolderDetailsKind.Folder,
            Id = segment,
            DisplayName = displayName,
            Locator = entryLocator,
            SubKind = subKind,
            ContentModificationRestricted = true,
            ModificationRestricted = true
        });
    }

    private static void AddFolderEntryWithId(IItemLocator loc, string id, string displayName, EFolderDetailsSubKind subKind, ref ChildFolderState state)
    {
        state.Locators.Add(loc);
        state.Values.Add(new FolderDetails
        {
            Kind = EFolderDetailsKind.Folder,
            Id = id,
            DisplayName = displayName,
            Locator = loc,
            SubKind = subKind,
            ContentModificationRestricted = true,
            ModificationRestricted = true
        });
    }

    private sealed class PageAccumulator
    {
        private readonly List<ItemLocator> locators;
        private readonly List<object> items;
        /// <summary>
        /// seenIds is exposed so callers can skip items repeated across pages, and Marker holds the
        /// paging position between requests.
        /// </summary>
        private readonly HashSet<string> seenIds;
        private string? marker;

        public PageAccumulator()
        {
            locators = new List<ItemLocator>();
            items = new List<object>();
            seenIds = new HashSet<string>();
        }

        public string? Marker
        {
            get
            {
                return marker;
            }
            set
            {
                marker = value;
            }
        }

        public List<ItemLocator> GetLocators()
        {
            return locators;
        }

        public List<object> GetItems()
        {
            return items;
        }

        public HashSet<string> GetSeenIds()
        {
            return seenIds;
        }
    }
}
