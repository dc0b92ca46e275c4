using System;
using System.IO;
using Lornetec.Utilities.NetStandard.Files;
using Microsoft.Win32;

namespace Lornetec.CompareTool.AddIn.Common
{
    /// <summary>
    /// Decides whether a file comes from iManage, NetDocuments, OneDrive or a web location rather
    /// than a plain local folder.
    /// </summary>
    public static class DmsHelperForAddIns
    {
        public static bool IsDmsDocument(FilePath path)
        {
            var raw = path.ToString();
            if (string.IsNullOrWhiteSpace(raw))
                return false;

            // accept both explicit URLs and plain absolute paths
            raw = raw.Trim();

            // http(s) URLs are DMS docs when iManage, NetDocuments or OneDrive intercepts saves/opens
            if (IsHttpOrHttpsUrl(raw))
                return true;

            // file:// URIs are treated as "not DMS", because our detectors only make sense for local paths.
            if (IsFileUri(raw))
                return false;

            // UNC is not supported for DMS gating (NetDocuments Echo is drive-letter anchored)
            if (IsUncPath(raw))
                return false;

            // Treat only fully-qualified local drive paths as plausible DMS paths
            if (IsDriveLetterRootedAbsolute(raw))
            {
                // iManage follows a very specific path shape, as documented by https://imanage.com/resource_center/OfficeClientSettings.html (pg 31)
                // example: C:\Users\<username>\AppData\Roaming\iManage\Work\Recent\WorkSite==X!YYYYYYYYYY!WSDATA!D\A.docx
                if (IsIManageDocument(path))
                    return true;

                // NetDocuments commonly map to a drive letter but prefixed to Echo path (eg C:\<user>\netdocuments).
                if (IsNetDocuments(path))
                    return true;

                // OneDrive: path is under a CurrentUser SyncRoot MountPoint when the user has OD enabled.
                // NB this is not just for DMS/SharePoint... but we don't care about local path docs.
                if (IsUnderOneDriveSyncRoot(raw))
                    return true;

                return false;
            }

            return false;
        }

        /// <summary>
        /// The prefix test comes first because Uri.TryCreate also accepts plain paths like
        /// "C:\a.docx" as file URIs.
        /// </summary>
        private static bool IsHttpOrHttpsUrl(string s) =>
            (s.StartsWith($"{Uri.UriSchemeHttp}://", StringComparison.OrdinalIgnoreCase) ||
             s.StartsWith($"{Uri.UriSchemeHttps}://", StringComparison.OrdinalIgnoreCase)) &&
            Uri.TryCreate(s, UriKind.Absolute, out var u) &&
            (u.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) ||
             u.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The prefix test keeps plain drive paths from being classed as file URIs by
        /// Uri.TryCreate.
        /// </summary>
        private static bool IsFileUri(string s) =>
            s.StartsWith($"{Uri.UriSchemeFile}://", StringComparison.OrdinalIgnoreCase) &&
            Uri.TryCreate(s, UriKind.Absolute, out var u) &&
            u.Scheme.Equals(Uri.UriSchemeFile, StringComparison.OrdinalIgnoreCase);

        private static bool IsUncPath(string s) =>
            s.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Example: "C:\docs\a.docx" passes; "C:docs\a.docx" and "\\server\share\a.docx" fail.
        /// </summary>
        private static bool IsDriveLetterRootedAbsolute(string s)
        {
            if (!IsPathFullyQualifiedCompat(s))
                return false;

            var root = Path.GetPathRoot(s);
            if (string.IsNullOrEmpty(root))
                return false;

            // want "C:\" from GetPathRoot; reject odd forms
            if (root.Length >= 3 && char.IsLetter(root[0]) && root[1] == ':' &&
                (root[2] == Path.DirectorySeparatorChar || root[2] == Path.AltDirectorySeparatorChar))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Compared against %APPDATA%\iManage\Work plus a separator, so "Work" itself and a sibling
        /// like "WorkOld" do not match.
        /// </summary>
        private static bool IsIManageDocument(FilePath path)
        {
            var iManageRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "iManage", "Work");
            // Uses the untrimmed path string, not the trimmed copy in IsDmsDocument.
            return path.ToString().StartsWith(iManageRoot + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsNetDocuments(FilePath path)
        {
            // NetDocuments docs show up at 'wherever the path on the Echo is', eg
            // echo = c:\users\user.name\netdocuments
            // open docs: c:\users\user.name\netdocuments\library\blah\blah.docx
            string prefix = NetDocsEchoPrefix;

            if (string.IsNullOrWhiteSpace(prefix))
                return false;

            string Normalize(string p)
            {
                // This call only works with paths that:
                // - Contain no illegal characters.
                // - Are shorter than 260 characters, otherwise throws PathTooLongException
                // also resolves any . and .. (not overly useful for our use-case).
                return Path.GetFullPath(Environment.ExpandEnvironmentVariables(p))
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }

            // GetFullPath exceptions here are not caught and reach the caller of IsDmsDocument.
            var target = Normalize(path.ToString());
            var root = Normalize(prefix);

            // Direct match to root or within root
            var sep = Path.DirectorySeparatorChar.ToString();
            // Example: with root "C:\Users\a\netdocuments", "...\netdocuments\lib\x.docx" matches,
            // but "...\netdocuments2\x.docx" does not.
            return target.Equals(root, StringComparison.OrdinalIgnoreCase) ||
                   target.StartsWith(root + sep, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads the registry on every call; returns null when neither hive has a value, otherwise
        /// a full path without a trailing separator.
        /// </summary>
        public static string NetDocsEchoPrefix
        {
            get
            {
                // HKLM is checked first since this is computer-wide policy; HKCU is the fallback.
                var raw = GetEchoingFolderPath(RegistryHive.LocalMachine) ??
                          GetEchoingFolderPath(RegistryHive.CurrentUser);
                return !string.IsNullOrWhiteSpace(raw)
                    ? Path.GetFullPath(Environment.ExpandEnvironmentVariables(raw))
                        .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                    : null;
            }
        }

        /// <summary>
        /// Any exception counts as not under OneDrive.
        /// </summary>
        private static bool IsUnderOneDriveSyncRoot(string localPath)
        {
            try
            {
                var roots = OneDriveMountPointsCache.Get();
                if (roots.Length == 0)
                    return false;

                var full = TryGetFullPath(localPath);
                if (string.IsNullOrEmpty(full))
                    return false;

                foreach (var mount in roots)
                {
                    // simple case-insensitive prefix check, then boundary check
                    if (PathStartsWith(full, mount))
                        return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same normalisation as the cached mount points: backslashes and no trailing separator, so
        /// the prefix check lines up; null when the path cannot be resolved.
        /// </summary>
        private static string TryGetFullPath(string p)
        {
            try { return Path.GetFullPath(p).Replace('/', '\\').TrimEnd('\\'); }
            catch { return null; }
        }

        /// <summary>
        /// Boundary check: "C:\OneDrive" matches "C:\OneDrive\a.docx" but not
        /// "C:\OneDriveX\a.docx". A mount "D:\" is stored as "D:", and "D:\a.docx" still matches.
        /// </summary>
        private static bool PathStartsWith(string path, string prefix)
        {
            if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            
            if (path.Length == prefix.Length) return true; // exactly at root

            char next = path[prefix.Length];
            return next == '\\' || next == '/';
        }


        /// <summary>
        /// Echo Folder (and Library subfolder) are automatically bolted to the path in HKCU/HKLM\Software\WOW6432Node\NetVoyage\NetDocuments\EchoingFolderPath.
        /// </summary>
        private static string GetEchoingFolderPath(RegistryHive hive)
        {
            // The 32-bit view is read first, then the 64-bit view; a whitespace-only 32-bit value
            // also falls through.
            using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
            using var appKey = baseKey.OpenSubKey(@"SOFTWARE\NetVoyage\NetDocuments");

            var raw = appKey?.GetValue("EchoingFolderPath") as string;
            if (!string.IsNullOrWhiteSpace(raw)) return raw;

            // Try 64 bit hive as some deployments are scoped that way.
            using var baseKey64 = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            using var appKey64 = baseKey64.OpenSubKey(@"SOFTWARE\NetVoyage\NetDocuments");
            return appKey64?.GetValue("EchoingFolderPath") as string;
        }
        

        /// <summary>
        /// Caches OneDrive mount points so save checks do not read the registry every time.
        /// </summary>
        private static class OneDriveMountPointsCache
        {
            private const string SyncRootRegistry =
                @"Software\SyncEngines\Providers\OneDrive"; // contains SyncRoot subkeys with MountPoint

            /// <summary>
            /// An empty result expires after a minute, so a OneDrive set up after start-up is
            /// picked up soon; a populated one lasts an hour.
            /// </summary>
            private static readonly TimeSpan EmptyResultTtl = TimeSpan.FromMinutes(1);
            private static readonly TimeSpan PopulatedResultTtl = TimeSpan.FromHours(1);
            private static readonly object _gate = new();
            private static string[] _cached;
            private static DateTime _cachedUntilUtc;

            public static string[] Get()
            {
                // Fast path: avoid taking the lock on every save probe while the cache is fresh.
                var local = _cached;
                if (local != null && DateTime.UtcNow < _cachedUntilUtc)
                    return local;

                lock (_gate)
                {
                    // Re-check inside the lock: another thread may have populated it while we
                    // were waiting, so prefer their result instead of re-reading the registry.
                    if (_cached != null && DateTime.UtcNow < _cachedUntilUtc)
                        return _cached;

                    // Load never returns null, so the non-null checks above hold once it has run.
                    _cached = Load();
                    _cachedUntilUtc = DateTime.UtcNow +
                                      (_cached.Length == 0 ? EmptyResultTtl : PopulatedResultTtl);
                    return _cached;
                }
            }

            private static string[] Load()
            {
                try
                {
                    // Only the current user's OneDrive providers are read.
                    using var root = Registry.CurrentUser.OpenSubKey(SyncRootRegistry);
                    if (root == null) return Array.Empty<string>();

                    var list = new System.Collections.Generic.List<string>();
                    foreach (var sub in root.GetSubKeyNames())
                    {
                        using var k = root.OpenSubKey(sub);
                        if (k == null) continue;
                        var mount = k.GetValue("MountPoint") as string;
                        if (mount == null) continue;
                        if (string.IsNullOrEmpty(mount)) continue;
                        try
                        {
                            // A mount point that GetFullPath rejects is dropped without affecting
                            // the others.
                            list.Add(Path.GetFullPath(mount).Replace('/', '\\').TrimEnd('\\'));
                        }
                        catch
                        {
                            /* ignore bad entries */
                        }
                    }

                    return list.ToArray();
                }
                catch
                {
                    return Array.Empty<string>();
                }
            }
        }

        /// <summary>
        /// Accepts paths starting with "\\" or a drive letter, colon and separator; "C:foo" and
        /// "\foo" are rejected.
        /// </summary>
        private static bool IsPathFullyQualifiedCompat(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;

            // UNC
            if (path.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase))
                return true;

            // Drive-rooted like C:\foo (require a separator after drive)
            if (path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':')
            {
                if (path[2] == Path.DirectorySeparatorChar || path[2] == Path.AltDirectorySeparatorChar)
                    return true;
            }

            return false;
        }
    }
}
