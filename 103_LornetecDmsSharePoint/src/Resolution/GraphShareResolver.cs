using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.SharePoint.Auth;
using Lornetec.Dms.SharePoint.Graph;
using Lornetec.Identity;
using IAuthCoordinator = Lornetec.Identity.IAuthCoordinator;
using AccountInfo = Lornetec.Identity.AccountInfo;
using log4net;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;

namespace Lornetec.Dms.SharePoint.Resolution;

/// <summary>
/// Resolves SharePoint items from Graph. URL → <c>/shares/{encoded}/driveItem</c> (sharing token =
/// <c>"u!" + Base64url(url-without-padding)</c>), list item → <c>/shares/{encoded}/list/items/{id}/driveItem</c>,
/// drive/item IDs → <c>/drives/{d}/items/{i}</c>.
/// Own-OneDrive files (<c>/personal/&lt;owner&gt;/…</c>): <see cref="ResolveMyDrivePathAsync"/> finds the owning drive among
/// <c>/me/drives</c> (matched by web URL) and resolves the path relative to it.
/// With several signed-in accounts, each call is routed to the account that owns the URL.
/// </summary>
public sealed class GraphShareResolver : IGraphShareResolver
{
    private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);
    private readonly IGraphClientFactory _clientFactory;
    private readonly IAuthCoordinator _auth;

    public GraphShareResolver(IGraphClientFactory clientFactory, IAuthCoordinator auth)
    {
        _clientFactory = clientFactory;
        _auth          = auth;
    }

    public async Task<ShareResolveResult> ResolveByUrlAsync(Uri webUrl, IdentityAuthContext authContext, CancellationToken ct)
    {
        // Routing happens before the client is created, so the token belongs to the account that
        // owns the URL. TenantRoutingAmbiguousException is raised here, outside the 404 handling.
        var routedContext = await PreferAccountForUrlAsync(authContext, webUrl, ct).ConfigureAwait(false);
        var routedHome = RoutedAccountHomeId(authContext, routedContext);

        try
        {
            var client = await _clientFactory.CreateAsync(routedContext, ct).ConfigureAwait(false)
                ?? throw new AuthRequiredException("SharePoint is not signed in; cached token unavailable for URL resolve.");
            try
            {
                var token = ToSharingToken(webUrl.AbsoluteUri);
                var item = await client.Shares[token].DriveItem.GetAsync(cancellationToken: ct).ConfigureAwait(false);
                return new ShareResolveResult(item, routedHome);
            }
            finally
            {
                (client as IDisposable)?.Dispose();
            }
        }
        catch (ODataError ex) when (ex.ResponseStatusCode == 404)
        {
            return new ShareResolveResult(null, routedHome);
        }
    }

    /// <summary>
    /// Resolves an own-OneDrive file from its <c>/personal/&lt;owner&gt;/&lt;path&gt;</c> URL: finds the owning drive among
    /// <c>/me/drives</c> and resolves the path relative to it. Returns an unresolved result when the URL isn't
    /// personal-site-shaped, no drive of the account owns it, or the drive holds no such path.
    /// </summary>
    public async Task<ShareResolveResult> ResolveMyDrivePathAsync(Uri personalOneDriveUrl, IdentityAuthContext authContext, CancellationToken ct)
    {
        var routedContext = await PreferAccountForUrlAsync(authContext, personalOneDriveUrl, ct).ConfigureAwait(false);
        var routedHome = RoutedAccountHomeId(authContext, routedContext);

        // Routing runs before the shape check, so a non-personal URL can still throw on ambiguous
        // accounts.
        if (!PersonalSiteUrl.TryGetFilePath(personalOneDriveUrl, out var siteSegment, out var relativePath))
            return new ShareResolveResult(null, routedHome);

        var client = await _clientFactory.CreateAsync(routedContext, ct).ConfigureAwait(false)
            ?? throw new AuthRequiredException("SharePoint is not signed in; cached token unavailable for personal-drive path resolve.");
        try
        {
            var driveId = await FindOwnPersonalDriveIdAsync(client, personalOneDriveUrl, siteSegment, ct).ConfigureAwait(false);
            if (driveId == null)
                return new ShareResolveResult(null, routedHome);

            var driveItem = await GetDriveItemAtPathAsync(client, driveId, relativePath, ct).ConfigureAwait(false);
            return new ShareResolveResult(driveItem, routedHome);
        }
        finally
        {
            (client as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Returns the id of the drive among <c>/me/drives</c> that owns the personal site <paramref name="siteSegment"/>,
    /// or null when none does.
    /// </summary>
    private static async Task<string?> FindOwnPersonalDriveIdAsync(GraphServiceClient client, Uri url, string siteSegment, CancellationToken ct)
    {
        List<Drive> drives;
        try
        {
            drives = await GetUserDrivesAsync(client, ct).ConfigureAwait(false);
        }
        catch (ODataError ex)
        {
            _log.Warn($"Personal-drive resolve: /me/drives enumeration failed for {url.Host} ({ex.ResponseStatusCode} {ex.Error?.Code}): {ex.Error?.Message ?? ex.Message}");
            // Enumeration errors are logged with host and Graph code and then rethrown. They are
            // not turned into an unresolved result, because that would look like "no owning
            // drive".
            throw;
        }

        var drive = SelectOwnPersonalDrive(drives, url, siteSegment);
        if (drive == null)
            _log.Info($"Personal-drive resolve: none of {drives.Count} drives from /me/drives owns /personal/{siteSegment} on {url.Host}");
        return drive?.Id;
    }

    /// <summary>Picks the first drive with an id whose web URL belongs to the personal site of <paramref name="url"/>.</summary>
    internal static Drive? SelectOwnPersonalDrive(IEnumerable<Drive> drives, Uri url, string siteSegment)
    {
        // Drives without an id are skipped, since they can't be addressed. When several drives
        // match, the first one in /me/drives order wins.
        return drives.FirstOrDefault(d => !string.IsNullOrEmpty(d.Id) && PersonalSiteUrl.DriveMatchesPersonalSite(d.WebUrl, url, siteSegment));
    }

    /// <summary>
    /// Resolves <paramref name="relativePath"/> on the given drive by path; a 404 yields null, any other Graph
    /// error falls back to walking the children from the drive root.
    /// </summary>
    private static async Task<DriveItem?> GetDriveItemAtPathAsync(GraphServiceClient client, string driveId, string relativePath, CancellationToken ct)
    {
        try
        {
            return await client.Drives[driveId].Root.ItemWithPath(relativePath).GetAsync(cancellationToken: ct).ConfigureAwait(false);
        }
        catch (ODataError ex) when (ex.ResponseStatusCode == 404)
        {
            return null;
        }
        catch (ODataError ex)
        {
            _log.Warn($"Personal-drive resolve: path lookup on drive {driveId} failed ({ex.ResponseStatusCode} {ex.Error?.Code}): {ex.Error?.Message ?? ex.Message}; walking children instead");
            // Only non-404 Graph errors fall back to the slower per-level listing. A 404 from the
            // path lookup is trusted as "no such file".
            return await WalkPathAsync(
                (itemId, token) => EnumerateChildrenAsync(client, driveId, itemId, token),
                "root", relativePath, ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Walks <paramref name="relativePath"/> segment by segment from <paramref name="startItemId"/>, matching each
    /// segment case-insensitively against the children returned by <paramref name="getChildren"/>. Returns the final
    /// DriveItem, or null if any segment is missing.
    /// </summary>
    internal static async Task<DriveItem?> WalkPathAsync(
        Func<string, CancellationToken, Task<IReadOnlyList<DriveItem>>> getChildren,
        string startItemId, string relativePath, CancellationToken ct)
    {
        DriveItem? item = null;
        var currentId = startItemId;
        // RemoveEmptyEntries drops leading, trailing and doubled slashes. An empty or "/" path
        // loops zero times and returns null, not the start item.
        var segments = relativePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i < segments.Length; i++)
        {
            var name = segments[i];
            var children = await getChildren(currentId, ct).ConfigureAwait(false);
            // Only the first case-insensitive name match is taken. If siblings differ only by
            // case, the earlier one in the listing wins.
            item = children.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            // A missing child, or one without an id, ends the walk, because the next level can't
            // be listed without an id.
            if (string.IsNullOrEmpty(item?.Id))
                return null;
            currentId = item.Id!;
        }
        return item;
    }

    private static async Task<IReadOnlyList<DriveItem>> EnumerateChildrenAsync(GraphServiceClient client, string driveId, string itemId, CancellationToken ct)
    {
        var result = new List<DriveItem>();
        // Every page is read before matching, so one folder costs as many calls as it has pages.
        await foreach (var driveItem in PagedAsyncEnumerable.EnumerateAsync(
            (nextLink, token) => nextLink == null
                ? client.Drives[driveId].Items[itemId].Children.GetAsync(cancellationToken: token)
                : client.Drives[driveId].Items[itemId].Children.WithUrl(nextLink).GetAsync(cancellationToken: token),
            page => page.Value,
            page => page.OdataNextLink,
            ct).ConfigureAwait(false))
        {
            result.Add(driveItem);
        }

        return result;
    }

    /// <summary>
    /// Enumerates the signed-in user's readable drives (<c>/me/drives</c>) — the user's own
    /// <c>personal</c> OneDrive plus every mounted document library / shared-with-me drive. Paginates.
    /// </summary>
    private static async Task<List<Drive>> GetUserDrivesAsync(GraphServiceClient client, CancellationToken ct)
    {
        var drives = new List<Drive>();
        await foreach (var drive in PagedAsyncEnumerable.EnumerateAsync(
            (nextLink, token) => nextLink == null
                ? client.Me.Drives.GetAsync(cancellationToken: token)
                : client.Me.Drives.WithUrl(nextLink).GetAsync(cancellationToken: token),
            page => page.Value,
            page => page.OdataNextLink,
            ct).ConfigureAwait(false))
        {
            drives.Add(drive);
        }

        return drives;
    }

    /// <summary>Home account id of <paramref name="routed"/> when routing changed the account, otherwise null.</summary>
    private static string? RoutedAccountHomeId(IdentityAuthContext original, IdentityAuthContext routed)
    {
        // The ids are compared ordinally, so an unchanged context yields null. ShareResolveResult
        // then reports no re-routing.
        if (string.Equals(routed.PreferredAccountHomeId, original.PreferredAccountHomeId, StringComparison.Ordinal))
            return null;
        return routed.PreferredAccountHomeId;
    }

    /// <summary>
    /// Picks the signed-in account that owns <paramref name="webUrl"/> when the context names none and more than one
    /// account is cached: first by personal-site owner, then by tenant prefix, then by verified domains.
    /// </summary>
    private async Task<IdentityAuthContext> PreferAccountForUrlAsync(IdentityAuthContext ctx, Uri webUrl, CancellationToken ct)
    {
        // An account already named by the caller is always kept, and routing never overrides it.
        if (!string.IsNullOrEmpty(ctx.PreferredAccountHomeId))
            return ctx;

        var tenantPrefix = SharePointCloudConfig.ExtractTenantFromUrl(webUrl.AbsoluteUri);
        // URLs whose tenant can't be read are left on the caller's context without looking up
        // accounts.
        if (string.IsNullOrEmpty(tenantPrefix))
            return ctx;

        var accounts = await _auth.GetAccountsAsync(ct).ConfigureAwait(false);
        // With zero or one cached account there is nothing to choose, so the context passes
        // through unchanged.
        if (accounts.Count <= 1)
            return ctx;

        var ownerSegment = PersonalSiteUrl.TryGetOwnerSegment(webUrl);
        if (ownerSegment != null)
        {
            var owners = accounts
                .Where(a => string.Equals(ToPersonalSiteSegment(a.Username), ownerSegment, StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (owners.Count == 1)
                return ctx with { PreferredAccountHomeId = owners[0].HomeAccountId };
            // Two or more accounts with the same personal-site owner can't be told apart by the
            // later tenant checks, so this throws instead of guessing. With no owner match, the
            // code falls through to the tenant-prefix check.
            if (owners.Count > 1)
                throw new TenantRoutingAmbiguousException(tenantPrefix, accounts.Count,
                    "Multiple signed-in SharePoint accounts match personal-site owner '" + ownerSegment + "'. Sign in to the matching tenant in Settings → Cloud Storage.");
        }

        // Tenant-prefix matching costs nothing and is tried first. The verified-domain probe makes
        // Graph calls and runs only when no username matches.
        var match = accounts.FirstOrDefault(a => UsernameMatchesTenantPrefix(a.Username, tenantPrefix))
            ?? await ProbeAccountByVerifiedDomainAsync(accounts, webUrl, ct).ConfigureAwait(false);
        // Reaching this point means more than one account is cached and none can be tied to the
        // URL. Throwing stops the call from going to an arbitrary account.
        if (match == null)
        {
            _log.Warn($"PreferAccountForUrlAsync: no account matched host '{webUrl.Host}' (tenant prefix '{tenantPrefix}') across {accounts.Count} cached accounts, even after verified-domains probe.");
            throw new TenantRoutingAmbiguousException(tenantPrefix, accounts.Count,
                "Couldn't determine which signed-in SharePoint account owns '" + webUrl.Host + "'. Sign in to the matching tenant in Settings → Cloud Storage.");
        }

        return ctx with { PreferredAccountHomeId = match.HomeAccountId };
    }

    /// <summary>Maps a username to its personal-site segment form (dots and '@' become underscores).</summary>
    private static string ToPersonalSiteSegment(string username)
    {
        return username.Replace('.', '_').Replace('@', '_');
    }

    /// <summary>
    /// True when <paramref name="username"/>'s domain (its part after the <c>@</c>) equals the URL's tenant prefix
    /// (with a trailing <c>-my</c> stripped) or starts with it followed by a dot.
    /// </summary>
    internal static bool UsernameMatchesTenantPrefix(string? username, string tenantPrefix)
    {
        if (string.IsNullOrEmpty(username))
            return false;
        var at = username.IndexOf('@');
        // Rejects usernames with no '@' and ones that end in '@', which would leave an empty
        // domain.
        if (at < 0 || at >= username.Length - 1)
            return false;
        var domain = username.Substring(at + 1);

        // Strip the OneDrive `-my` suffix from the tenant before comparing.
        var apex = tenantPrefix.EndsWith("-my", StringComparison.OrdinalIgnoreCase)
            ? tenantPrefix.Substring(0, tenantPrefix.Length - "-my".Length)
            : tenantPrefix;
        return domain.StartsWith(apex + ".", StringComparison.OrdinalIgnoreCase)
               || domain.Equals(apex, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// This call is never routed. It uses the caller's context as given, because drive and item ids
    /// carry no host to route by.
    /// </summary>
    public async Task<DriveItem?> ResolveByDriveIdsAsync(string driveId, string itemId, string? versionId, IdentityAuthContext authContext, CancellationToken ct)
    {
        try
        {
            var client = await _clientFactory.CreateAsync(authContext, ct).ConfigureAwait(false)
                ?? throw new AuthRequiredException("SharePoint is not signed in; cached token unavailable for drive/item resolve.");
            try
            {
                var item = await client.Drives[driveId].Items[itemId].GetAsync(cancellationToken: ct).ConfigureAwait(false);
                return item;
            }
            finally
            {
                (client as IDisposable)?.Dispose();
            }
        }
        catch (ODataError ex) when (ex.ResponseStatusCode == 404)
        {
            return null;
        }
    }

    /// <summary>Resolves a SharePoint ListItem view URL (or list-item header URL) via /shares/{token}/list/items/{id}/driveItem.</summary>
    public async Task<ShareResolveResult> ResolveByListItemAsync(string listUrl, string listItemId, IdentityAuthContext authContext, CancellationToken ct)
    {
        var routedContext = authContext;
        // A list URL that doesn't parse skips routing. ToSharingToken later throws
        // ArgumentException for that same string.
        if (Uri.TryCreate(listUrl, UriKind.Absolute, out var parsedList))
            routedContext = await PreferAccountForUrlAsync(authContext, parsedList, ct).ConfigureAwait(false);
        var routedHome = RoutedAccountHomeId(authContext, routedContext);

        try
        {
            var client = await _clientFactory.CreateAsync(routedContext, ct).ConfigureAwait(false)
                ?? throw new AuthRequiredException("SharePoint is not signed in; cached token unavailable for list-item resolve.");
            try
            {
                var token = ToSharingToken(listUrl);
                var item = await client.Shares[token].List.Items[listItemId].DriveItem.GetAsync(cancellationToken: ct).ConfigureAwait(false);
                return new ShareResolveResult(item, routedHome);
            }
            finally
            {
                (client as IDisposable)?.Dispose();
            }
        }
        catch (ODataError ex) when (ex.ResponseStatusCode == 404)
        {
            return new ShareResolveResult(null, routedHome);
        }
    }

    /// <summary>
    /// Verified-domain probe that scans every account in <paramref name="accounts"/> for one whose tenant's
    /// verified domains (Graph <c>/organization</c>) include the URL host or a parent domain of it.
    /// Results are kept in <see cref="_verifiedDomainsByAccount"/>, so each account is queried at most once.
    /// </summary>
    private async Task<AccountInfo?> ProbeAccountByVerifiedDomainAsync(IReadOnlyList<AccountInfo> accounts, Uri webUrl, CancellationToken ct)
    {
        var host = webUrl.Host;
        foreach (var account in accounts)
        {
            try
            {
                // A cached entry skips the Graph call. Only successful probes are stored, so an
                // account that failed or had no client is tried again on the next scan.
                if (!_verifiedDomainsByAccount.TryGetValue(account.HomeAccountId, out var verifiedDomains))
                {
                    var probeCtx = new IdentityAuthContext
                    {
                        ParentWindowHandle = IntPtr.Zero,
                        AllowInteractive = false,
                        PreferredAccountHomeId = account.HomeAccountId,
                    };
                    var probeClient = await _clientFactory.CreateAsync(probeCtx, ct).ConfigureAwait(false);
                    // An account with no cached token is skipped, not treated as a failure. The
                    // probe context is non-interactive, so no sign-in prompt appears in the middle
                    // of the scan.
                    if (probeClient is null) continue;

                    try
                    {
                        var orgPage = await probeClient.Organization.GetAsync(cancellationToken: ct).ConfigureAwait(false);
                        var orgs = orgPage?.Value;
                        var domains = new List<string>();
                        if (orgs != null)
                        {
                            foreach (var org in orgs)
                            {
                                if (org.VerifiedDomains == null) continue;
                                foreach (var d in org.VerifiedDomains)
                                    if (!string.IsNullOrEmpty(d.Name)) domains.Add(d.Name!);
                            }
                        }
                        verifiedDomains = domains;
                        _verifiedDomainsByAccount[account.HomeAccountId] = verifiedDomains;
                    }
                    finally
                    {
                        (probeClient as IDisposable)?.Dispose();
                    }
                }

                foreach (var domain in verifiedDomains)
                {
                    // A host matches when it equals a verified domain or is a subdomain of one.
                    // For example, "contoso.sharepoint.com" matches "sharepoint.com" but not
                    // "tososharepoint.com".
                    if (string.Equals(host, domain, StringComparison.OrdinalIgnoreCase) ||
                        host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase))
                        return account;
                }
            }
            catch (Exception ex)
            {
                // Probe failure shouldn't abort the scan — a token revoked on one account shouldn't
                // bury the right answer on the next.
                _log.Info($"ProbeAccountByVerifiedDomain: skipping {account.HomeAccountId}: {ex.Message}");
            }
        }
        // Returns null only after every account has been probed or skipped.
        return null;
    }

    // Per-account verified domains, cached across PreferAccountForUrlAsync invocations so Graph
    // /organization is queried at most once per account for the process lifetime.
    private static readonly ConcurrentDictionary<string, IReadOnlyCollection<string>> _verifiedDomainsByAccount
        = new ConcurrentDictionary<string, IReadOnlyCollection<string>>();

    /// <summary>
    /// Encodes an absolute http(s) URL into Graph's sharing-token form: <c>"u!" + base64url(url-bytes).TrimEnd('=')</c>, with
    /// <c>+</c> replaced by <c>-</c> and <c>/</c> replaced by <c>_</c>.
    /// </summary>
    public static string ToSharingToken(string url)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(url, nameof(url));
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) ||
            uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            throw new ArgumentException("Sharing-token URL must be absolute http(s)", nameof(url));

        // The token encodes the caller's string exactly as passed, not the Uri's normalized form.
        // That is why ResolveByUrlAsync passes AbsoluteUri.
        var bytes = Encoding.UTF8.GetBytes(url);
        // For example, base64 "aHR0cHM6Ly9h+/8=" becomes "aHR0cHM6Ly9h-_8". The padding is trimmed
        // and the '+' and '/' characters are swapped so the token is path-safe.
        var b64 = Convert.ToBase64String(bytes)
            .TrimEnd('=')
            .Replace('/', '_')
            .Replace('+', '-');
        return "u!" + b64;
    }
}

/// <summary>
/// Outcome of a <see cref="GraphShareResolver"/> resolve. <see cref="DriveItem"/> is <c>null</c> when the
/// item doesn't resolve; <see cref="ResolvedAccountHomeId"/> is set when the call was routed to a different account.
/// </summary>
// repeat of Resolution/ShareResolveResult.cs (the shape FileResolver reads: Item, RoutedHomeAccountId)
// public sealed record ShareResolveResult(DriveItem? DriveItem, string? ResolvedAccountHomeId = null);
