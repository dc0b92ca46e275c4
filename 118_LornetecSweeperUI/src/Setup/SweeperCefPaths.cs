using System;
using System.IO;
using Lornetec.Utilities.NetStandard;

using ILog = log4net.ILog;

namespace Lornetec.Sweeper.UI.Setup
{
    /// <summary>
    /// Canonical filesystem locations the Sweeper UI host writes to. Each mode gets its own Chromium
    /// cache directory so the user's profile and the admin profile editor don't share storage.
    /// </summary>
    /// <remarks>
    /// Root lives under <c>%TEMP%</c>; <see cref="DeleteRoot"/> wipes it.
    /// </remarks>
    static class SweeperCefPaths
    {
        static readonly ILog Log = log4net.LogManager.GetLogger(typeof(SweeperCefPaths));

        /// <summary>Parent of every per-mode cache directory (see <see cref="CachePath"/>).</summary>
        public static string RootDir =>
            Path.Combine(Path.GetTempPath(), "Lornetec.Sweeper");

        /// <summary>Per-mode Chromium cache directory under <see cref="RootDir"/>.</summary>
        public static string CachePath(CommandLineOptions.AppMode mode) =>
            Path.Combine(RootDir, mode == CommandLineOptions.AppMode.AdminProfileEditor
                ? "chromium-admin"
                : "chromium");

        /// <summary>
        /// Location of one CefGlue profile user-data directory, directly under <see cref="RootDir"/>
        /// and apart from the <c>chromium</c>/<c>chromium-admin</c> caches.
        /// </summary>
        public static string CefGlueCachePath(bool admin, string chromeVersion) =>
            CefGlueCachePath(RootDir, admin, chromeVersion);

        /// <summary>Root-parameterised core of <see cref="CefGlueCachePath(bool,string)"/>.</summary>
        public static string CefGlueCachePath(string root, bool admin, string chromeVersion) =>
            Path.Combine(root, $"{(admin ? "cefglue-admin" : "cefglue")}-{chromeVersion}");

        /// <summary>
        /// Per-user Chromium profile root on macOS, outside <see cref="RootDir"/>, under the clean
        /// application data directory.
        /// </summary>
        public static string MacCefProfileRoot =>
            Path.Combine(Directories.ZaldeRexAppData, "CefProfiles");

        /// <summary>
        /// Recognises CefGlue profile folders (<c>cefglue</c>/<c>cefglue-admin</c>). Pass
        /// <paramref name="admin"/> to match only one flavour (<c>false</c> → regular UI,
        /// <c>true</c> → admin profile editor).
        /// </summary>
        public static bool IsCefGlueProfile(string directoryName, bool? admin = null)
        {
            // Matching is by case-insensitive prefix, so any entry whose name starts with
            // "cefglue", such as "cefglue-x", counts as a profile.
            if (!directoryName.StartsWith("cefglue", StringComparison.OrdinalIgnoreCase))
                return false;
            // With admin unset every cefglue entry matches; otherwise "cefglue-admin…" names match
            // only when admin is true and the rest only when it is false.
            return admin is null
                || directoryName.StartsWith("cefglue-admin", StringComparison.OrdinalIgnoreCase) == admin.Value;
        }

        /// <summary>Main Sweeper UI log file path.</summary>
        public static string LogFile => Path.Combine(RootDir, "cef.log");

        /// <summary>
        /// Removes the Chromium cache root so the next instance starts from a clean slate. With
        /// <paramref name="explicitPath"/> null the default root is wiped; non-null targets a specific
        /// directory.
        /// </summary>
        /// <param name="explicitPath">Overrides the default <see cref="RootDir"/>.</param>
        /// <param name="keepCefGlueProfiles">When true, preserves every <c>cefglue</c>-named entry
        /// (<see cref="IsCefGlueProfile"/>) under the root and wipes only the rest.</param>
        /// <remarks>
        /// Failures are logged but not thrown.
        /// </remarks>
        public static void DeleteRoot(string? explicitPath = null, bool keepCefGlueProfiles = false)
        {
            // Only a null path falls back to RootDir; an empty string is used as given.
            var root = explicitPath ?? RootDir;
            Log.Info($"Wiping CEF cache root" +
                     $"{(keepCefGlueProfiles ? " except the CefGlue profiles" : string.Empty)}: {root}");
            try
            {
                if (!Directory.Exists(root))
                    return;

                // A full wipe also removes cef.log, which lives under the same root.
                if (!keepCefGlueProfiles)
                {
                    Directory.Delete(root, recursive: true);
                    return;
                }

                // Only top-level entries are filtered; inside each non-profile folder everything
                // is deleted recursively.
                foreach (var entry in new DirectoryInfo(root).GetFileSystemInfos())
                {
                    if (IsCefGlueProfile(entry.Name))
                        continue;
                    // Errors are caught per entry so one locked file does not stop the rest from
                    // being removed.
                    try
                    {
                        if (entry is DirectoryInfo di)
                            di.Delete(recursive: true);
                        else
                            entry.Delete();
                    }
                    catch (Exception e)
                    {
                        Log.Warn($"Failed to wipe CEF cache entry '{entry.FullName}'.", e);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn($"Failed to wipe CEF cache root '{root}'.", e);
            }
        }
    }
}
