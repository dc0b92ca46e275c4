using System;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using ElraVan.WebHost.ComparisonViewer;
using Lornetec.WebFrame;
using System.Linq;

namespace Lornetec.CompareTool.Shell;

/// <summary>
/// An entry in the shell's "Recently Closed" list. Carries everything needed to
/// reopen the tab: title, icon, kind, the already-built result, temp files, and config.
/// </summary>
public sealed record ClosedComparison(
    string Title,
    string Icon,
    TabKind Kind,
    DateTimeOffset OpenedAt,
    IComparisonResult Result,
    CompareWindowTempFilesSetBase TempFiles,
    ComparisonViewerConfig Config,
    string? CustomTitle = null)
{
    /// <summary>
    /// Whether the stashed temp files still exist on disk, derived from the registered links.
    /// </summary>
    /// <param name="schemes">The hub's scheme handler factory — used to resolve each registered link to its path.</param>
    public bool IsRestorable(BundleSchemeHandlerFactory schemes)
    {
        ArgumentNullException.ThrowIfNull(schemes);

        // A redline tab with neither an inline PDF nor a workbook link has nothing to show, so it
        // cannot be reopened.
        if (Kind == TabKind.Redline && Config.LinkInlinePdf is null && Config.LinkInlineWorkbook is null)
        {
            return false;
        }

        // Every non-null link must resolve to an existing file; an empty link list counts as
        // restorable.
        return Config.RegisteredLinks
            .Where(link => link is not null)
            .All(link =>
            {
                // An unregistered link yields null, which makes the whole entry unrestorable.
                var path = schemes.TryGetRegisteredFilePath(link);
                return path is not null && System.IO.File.Exists(path);
            });
    }
}
