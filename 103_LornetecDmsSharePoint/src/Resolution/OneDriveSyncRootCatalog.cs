/*
 * Maps between local OneDrive-synced paths and their web URLs, using sync roots read from the
 * current user's registry. GetAll loads the root list lazily and keeps it until Refresh clears it,
 * so both mapping methods share one snapshot and read the registry only on the first call after a
 * refresh. Each direction picks the most specific root that contains the input on a path boundary:
 * the longest mount point for local paths and the longest URL namespace for URLs. It then rebuilds
 * the path on the other side from the remaining segments.
 */
using Microsoft.Win32;

using log4net;
using System.Reflection;

namespace Lornetec.Dms.SharePoint.Resolution;

/// <summary>
/// Loads OneDrive sync roots from <c>HKCU\Software\SyncEngines\Providers\OneDrive\*</c>.
/// The registry is read once and cached; <see cref="Refresh"/> drops the cache so the
/// next lookup reloads it.
/// </summary>
public sealed class OneDriveSyncRootCatalog : IOneDriveSyncRootCatalog
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);
    private readonly object _refreshLock = new();
    /// <summary>
    /// Null means not loaded yet. An empty list is a loaded result and stays cached, so a missing
    /// registry key is not read again until Refresh.
    /// </summary>
    private IReadOnlyList<SyncRoot>? _cache;

    public IReadOnlyList<SyncRoot> GetAll()
    {
        // Lock-free fast path: once a list is published, readers return it without taking the
        // lock.
        var cache = Volatile.Read(ref _cache);
        if (cache is not null)
        {
            return cache;
        }

        lock (_refreshLock)
        {
            // Checked again under the lock so that two threads which both saw null on the fast
            // path load the registry only once.
            if (_cache is not null)
            {
                return _cache;
            }

            // On non-Windows this stores an empty list, which is cached like any other result.
            _cache = LoadFromRegistry(OperatingSystem.IsWindows());
            return _cache;
        }
    }

    public void Refresh()
    {
        lock (_refreshLock)
        {
            // A reader that already passed the fast path may still return the old list; the next
            // GetAll call after this one reloads.
            _cache = null;
        }
    }

    /// <summary>
    /// Returns false for null or empty input, when no root contains the path, or when the built URL
    /// is not absolute. Both out values stay null in those cases.
    /// </summary>
    public bool TryMapLocalToUrl(string localPath, out Uri? webUrl, out SyncRoot? root)
    {
        webUrl = null;
        root = null;

        if (string.IsNullOrEmpty(localPath))
        {
            return false;
        }

        var normalizedLocal = NormalizePath(localPath);
        SyncRoot? bestRoot = null;
        string? bestMount = null;

        foreach (var candidate in GetAll())
        {
            var mount = NormalizePath(candidate.MountPoint);
            if (!PathBeginsWith(normalizedLocal, mount))
            {
                continue;
            }

            // The longest normalized mount wins, and on equal length the first root found is kept.
            // Example: with mounts C:\Sync and C:\Sync\Team, the path C:\Sync\Team\a.docx matches
            // both, and C:\Sync\Team is chosen.
            if (bestRoot is null || mount.Length > (bestMount?.Length ?? 0))
            {
                bestRoot = candidate;
                bestMount = mount;
            }
        }

        if (bestRoot is null || bestMount is null)
        {
            return false;
        }

        // A path equal to the mount gives an empty relative part, so the result is the namespace
        // followed by a single slash.
        var relative = normalizedLocal[bestMount.Length..].TrimStart('\\', '/');
        // Each segment is escaped on its own so the slashes stay literal separators. For example,
        // Team\a b#1.docx becomes Team/a%20b%231.docx.
        var encodedRel = string.Join('/', relative.Replace('\\', '/').Split('/').Select(Uri.EscapeDataString));
        // The namespace's trailing slash is trimmed first so that exactly one slash joins it to
        // the relative part.
        var candidateUrl = bestRoot.UrlNamespace.AbsoluteUri.TrimEnd('/') + "/" + encodedRel;

        if (Uri.TryCreate(candidateUrl, UriKind.Absolute, out var full))
        {
            webUrl = full;
            root = bestRoot;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false for a null URL, for no matching namespace, for a resolved path outside the
    /// mount, or for a path that Path.GetFullPath rejects.
    /// </summary>
    public bool TryMapUrlToLocal(Uri webUrl, out string? localPath, out SyncRoot? root)
    {
        localPath = null;
        root = null;

        if (webUrl is null)
        {
            return false;
        }

        SyncRoot? bestRoot = null;
        foreach (var candidate in GetAll())
        {
            if (!SyncRootUrlMatches(webUrl.AbsoluteUri, candidate.UrlNamespace.AbsoluteUri))
            {
                continue;
            }

            // The longest namespace wins, so a library root nested under a broader namespace takes
            // precedence; ties keep the first root found.
            if (bestRoot is null || candidate.UrlNamespace.AbsoluteUri.Length > bestRoot.UrlNamespace.AbsoluteUri.Length)
            {
                bestRoot = candidate;
            }
        }

        if (bestRoot is null)
        {
            return false;
        }

        // Slicing by the namespace length relies on the prefix match above having succeeded on the
        // AbsoluteUri strings; query and fragment are left out, as they are not part of the file path.
        var rel = Uri.UnescapeDataString(webUrl.GetLeftPart(UriPartial.Path)[bestRoot.UrlNamespace.AbsoluteUri.Length..].TrimStart('/'))
            .Replace('/', '\\');
        var local = Path.Combine(bestRoot.MountPoint, rel);

        try
        {
            // GetFullPath collapses any '..' segments that came from the decoded URL. The check
            // below rejects results that climb above the mount point.
            var resolved = Path.GetFullPath(local);
            var mountNorm = NormalizePath(bestRoot.MountPoint);
            if (!PathBeginsWith(resolved.Replace('/', '\\').TrimEnd('\\'), mountNorm))
            {
                return false;
            }

            localPath = resolved;
            root = bestRoot;
            return true;
        }
        catch
        {
            // Invalid path characters or similar failures from GetFullPath end the mapping as not
            // found instead of throwing.
            return false;
        }
    }

    private static bool SyncRootUrlMatches(string candidateWebUrl, string rootNamespace)
    {
        if (!candidateWebUrl.StartsWith(rootNamespace, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (candidateWebUrl.Length == rootNamespace.Length)
        {
            return true;
        }

        var boundary = candidateWebUrl[rootNamespace.Length];
        // A namespace that already ends in a slash supplies its own boundary, so any continuation
        // counts.
        if (rootNamespace.EndsWith('/'))
        {
            return true;
        }

        return boundary == '/' || boundary == '?' || boundary == '#';
    }

    /// <summary>
    /// Trailing separators are trimmed so that C:\Sync\ and C:\Sync compare equal. When GetFullPath
    /// throws, the raw string only has its separators normalized.
    /// </summary>
    private static string NormalizePath(string path)
    {
        try
        {
            return Path.GetFullPath(path).Replace('/', '\\').TrimEnd('\\');
        }
        catch
        {
            return path.Replace('/', '\\').TrimEnd('\\');
        }
    }

    /// <summary>
    /// A case-insensitive prefix test that also requires the next character to be a separator, so
    /// C:\Sync does not match C:\SyncOld\a.
    /// </summary>
    private static bool PathBeginsWith(string path, string prefix)
    {
        if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (path.Length == prefix.Length)
        {
            return true;
        }

        var boundary = path[prefix.Length];
        return boundary == '\\' || boundary == '/';
    }

    /// <summary>
    /// The isWindows argument lets callers force the empty result. The real OS check below still
    /// guards the registry calls if true is passed on another platform.
    /// </summary>
    internal static IReadOnlyList<SyncRoot> LoadFromRegistry(bool isWindows)
    {
        var roots = new List<SyncRoot>();

        if (!isWindows)
        {
            return roots;
        }

        if (!OperatingSystem.IsWindows())
        {
            return roots;
        }

        try
        {
            using var root = Registry.CurrentUser.OpenSubKey(@"Software\SyncEngines\Providers\OneDrive");
            if (root is null)
            {
                Log.Info("No OneDrive sync-root registry key present");
                return roots;
            }

            // Subkeys that vanish between listing and opening, or that lack a mount point or an
            // absolute URL namespace, are skipped without logging.
            foreach (var subName in root.GetSubKeyNames())
            {
                using var sub = root.OpenSubKey(subName);
                if (sub is null)
                {
                    continue;
                }

                var mountPoint = sub.GetValue("MountPoint") as string;
                var urlNamespace = sub.GetValue("UrlNamespace") as string;
                var libraryType = (sub.GetValue("LibraryType") as string) ?? string.Empty;

                if (string.IsNullOrEmpty(mountPoint) || string.IsNullOrEmpty(urlNamespace))
                {
                    continue;
                }

                if (!Uri.TryCreate(urlNamespace, UriKind.Absolute, out var ns))
                {
                    continue;
                }

                var kind = CategorizeSyncRoot(libraryType, mountPoint);

                roots.Add(new SyncRoot(mountPoint, ns, kind));
            }
        }
        catch (Exception ex) when (
            ex is System.Security.SecurityException
            or UnauthorizedAccessException
            or System.IO.IOException
            or InvalidOperationException
            or PlatformNotSupportedException)
        {
            // Only the listed exception types are caught. Roots read before the failure are still
            // returned, and GetAll caches them.
            Log.Warn("Failed to read OneDrive sync roots from registry: " + ex.Message);
        }

        return roots;
    }

    /// <summary>
    /// Order decides overlaps. The personal test is an exact match, the profile-folder test runs
    /// before the library-type substring tests, and team is tested before group and site. A library
    /// type of teamsite therefore yields Teams, and a team library mounted under the profile's
    /// Documents folder yields KfmRedirected.
    /// </summary>
    private static SyncRootKind CategorizeSyncRoot(string libraryType, string mountPoint)
    {
        // Known shapes:
        //   "personal"                          → personal OneDrive
        //   Documents/Desktop/Pictures path     → KFM-redirected
        //   "team"                              → Teams
        //   "group" / "site"                    → SharePoint
        //   anything else                       → Business (work OneDrive)
        if (libraryType.Equals("personal", StringComparison.OrdinalIgnoreCase))
        {
            return SyncRootKind.Personal;
        }

        var profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        if (mountPoint.StartsWith(Path.Combine(profile, "Documents"), StringComparison.OrdinalIgnoreCase)
            || mountPoint.StartsWith(Path.Combine(profile, "Desktop"), StringComparison.OrdinalIgnoreCase)
            || mountPoint.StartsWith(Path.Combine(profile, "Pictures"), StringComparison.OrdinalIgnoreCase))
        {
            return SyncRootKind.KfmRedirected;
        }

        if (libraryType.Contains("team", StringComparison.OrdinalIgnoreCase))
        {
            return SyncRootKind.Teams;
        }

        if (libraryType.Contains("group", StringComparison.OrdinalIgnoreCase))
        {
            return SyncRootKind.SharePoint;
        }

        if (libraryType.Contains("site", StringComparison.OrdinalIgnoreCase))
        {
            return SyncRootKind.SharePoint;
        }

        return SyncRootKind.Business;
    }
}
