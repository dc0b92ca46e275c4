using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Shell.Content;
using Lornetec.Tabs.Avalonia.Menu;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.WebFrame;

namespace Lornetec.CompareTool.Shell;

/// <summary>
///     Reopens a tab the user closed: rebuilds the comparison it showed and opens it as a
///     tab again.
/// </summary>
/// <remarks>
///     Given the finished result rather than the inputs, so nothing re-runs.
/// </remarks>
public class ShellTabRestorer
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ShellTabRestorer));

    /// <summary>
    /// Parsed once; the closed tab's title fills the placeholder.
    /// </summary>
    private static readonly System.Text.CompositeFormat RestoreFailed =
        System.Text.CompositeFormat.Parse(Culture.Shared.TabMenu_RestoreFailed);

    private readonly MainWindowViewModel _viewModel;
    private readonly IRecentlyClosedTabs _store;
    private readonly BundleSchemeHandlerFactory _schemes;
    private readonly IDialogService _dialog;

    // Set while a notice is posted but not yet shown, so failures in a row bring one notice.
    private bool _noticePending;

    /// <param name="viewModel">Creates and shows the restored tab.</param>
    /// <param name="store">The recently-closed list; entries are removed from it.</param>
    /// <param name="schemes">
    ///     Judges whether a closed comparison can still be restored.
    /// </param>
    /// <param name="dialog">
    ///     Tells the user when an entry cannot be reopened after all.
    /// </param>
    public ShellTabRestorer(
        MainWindowViewModel viewModel,
        IRecentlyClosedTabs store,
        BundleSchemeHandlerFactory schemes,
        IDialogService dialog)
    {
        _viewModel = viewModel;
        _store = store;
        _schemes = schemes;
        _dialog = dialog;
    }

    /// <summary>
    ///     Restores the tab an entry describes.
    /// </summary>
    /// <param name="entry">The entry to restore.</param>
    /// <returns>
    ///     The opened tab, or <c>null</c> when there is nothing to restore: the item is
    ///     not a comparison this restorer can rebuild, or its files are gone.
    /// </returns>
    public object? Restore(ClosedTabEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        if (entry.Item is not ClosedComparison closed)
        {
            // Not something this restorer can rebuild. A stray item must not crash anything.
            Log.Warn($"Recently-closed entry holds a {entry.Item?.GetType().Name ?? "null"}, not a comparison; dropping it");
            // Dropping the entry keeps it from being offered again on the next menu open.
            _store.Remove(entry);
            return null;
        }

        try
        {
            // The check runs inside the try, so an exception from it is treated like any other
            // failed restore.
            if (!closed.IsRestorable(_schemes))
            {
                Log.Warn($"Comparison '{closed.Title}' can no longer be reopened: its files are gone");
                // The entry is removed and the user is told, so it is not offered again.
                Drop(entry, closed);
                return null;
            }

            // The custom title is applied after creation so it replaces the default header the new
            // tab gets.
            TabItemModel tab = CreateTab(closed);

            // Carry the user's rename over to the restored tab.
            tab.CustomHeader = closed.CustomTitle;
            return tab;
        }
        catch (Exception e)
        {
            Log.Error($"Reopening comparison '{closed.Title}' failed", e);
            // Any failure drops the entry as well, so a broken comparison cannot be retried
            // forever.
            Drop(entry, closed);
            return null;
        }
    }

    /// <summary>
    ///     Opens the tab for a comparison, showing it straight away.
    /// </summary>
    /// <remarks>
    ///     The viewer configuration travels with the comparison.
    /// </remarks>
    internal virtual TabItemModel CreateTab(ClosedComparison closed) =>
        _viewModel.CreateViewerTab(
            WithoutRunStreams(closed.Result),
            closed.TempFiles,
            closed.Config,
            ownedRun: null,
            restored: true,
            id: null);

    /// <summary>The run results are disposable --- do not save these.</summary>
    internal static IComparisonResult WithoutRunStreams(IComparisonResult result)
        => result switch
        {
            DocxRedlineComparisonResult r => r with { ViewerPdfGenerationTask = null },
            _ => result,
        };

    /// <summary>
    ///     Runs an action on the UI thread, outside the command that triggered it.
    /// </summary>
    internal virtual void PostNotice(Action notice) =>
        Avalonia.Threading.Dispatcher.UIThread.Post(notice);

    /// <summary>
    ///     Removes a comparison that cannot be reopened and tells the user, with at most
    ///     one notice pending at a time.
    /// </summary>
    private void Drop(ClosedTabEntry entry, ClosedComparison closed)
    {
        // The entry is removed even when the notice is suppressed.
        _store.Remove(entry);
        // While a notice is waiting, further failures only remove their entries. Example: three
        // failures in a row bring one dialog naming the first title.
        if (_noticePending)
        {
            return;
        }

        // The message is built now, because by the time the notice runs the closed comparison's
        // title may no longer be at hand.
        _noticePending = true;
        string message = string.Format(
            System.Globalization.CultureInfo.CurrentCulture, RestoreFailed, closed.Title);
        PostNotice(() =>
        {
            // The flag is cleared before the dialog shows, so a failure during the dialog can post
            // a new notice.
            _noticePending = false;
            _dialog.Info(message);
        });
    }
}
