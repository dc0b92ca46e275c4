using System;
using System.IO;
using System.Reflection;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Windows.Setup;

/// <summary>
/// CEF throwaway-cache cleanup: removes leaked <c>%TEMP%\WebView*</c> cache directories
/// left behind by the WebView control.
/// </summary>
internal static class ShellCefPaths
{
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    // `WebView` + 32 hex + digits. Anchored so it only matches the cache dir name pattern as a whole.
    private static readonly System.Text.RegularExpressions.Regex _phantomCacheDirName =
        new(@"^WebView[0-9a-fA-F]{32}\d+$", System.Text.RegularExpressions.RegexOptions.CultureInvariant);

    /// <summary>
    /// Wipe leaked WebView cache directories directly under the temporary directory.
    /// Failures are logged and never thrown.
    /// </summary>
    public static void DeleteRoot()
    {
        var tempPath = Path.GetTempPath();

        _log.Info($"Wiping leaked WebViewControl CEF cache directories under: {tempPath}");

        string[] candidates;

        try
        {
            // The wildcard pre-filter is loose; the regex below narrows it to exact cache names.
            candidates = Directory.GetDirectories(tempPath, "WebView*");
        }
        catch (Exception ex)
        {
            _log.Warn($"Failed to enumerate '{tempPath}' for WebViewControl cache directories.", ex);
            return;
        }

        foreach (var candidate in candidates)
        {
            // Example match: "WebView" followed by 32 hex characters, then one or more digits;
            // "WebView" alone or with a suffix of letters is skipped.
            if (!_phantomCacheDirName.IsMatch(Path.GetFileName(candidate)))
            {
                continue;
            }

            try
            {
                // Recursive delete; a failure on one directory is logged and the loop moves on to
                // the rest.
                Directory.Delete(candidate, recursive: true);
            }
            catch (Exception ex)
            {
                _log.Warn($"Failed to wipe WebViewControl cache directory '{candidate}'.", ex);
            }
        }
    }
}
