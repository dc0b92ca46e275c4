using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Shell.Content;
using Lornetec.Tabs.Avalonia.Menu;

namespace Lornetec.CompareTool.Shell;

/// <summary>
///     The recently-closed list behind the tab menu on the native shell: last ten
///     tabs closed in this run, newest first.
/// </summary>
/// <remarks>
///     Delegates the list mechanics to the tabs layer's <see cref="RecentlyClosedTabs" />;
///     what stays native here is reading the comparison out of a closed shell tab.
/// </remarks>
public sealed class ShellRecentlyClosedTabs : IShellRecentlyClosedTabs
{
    /// <summary>
    /// Warnings go to this class's logger, so a tab that could not be kept shows up by name without
    /// interrupting the close.
    /// </summary>
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ShellRecentlyClosedTabs));

    /// <summary>
    /// Capacity ten: the tabs layer keeps the newest ten and lets older entries fall off the end.
    /// </summary>
    private readonly IRecentlyClosedTabs _inner = new RecentlyClosedTabs(capacity: 10);

    public ShellRecentlyClosedTabs()
    {
        // Re-raised with this instance as sender, so listeners never see the inner list.
        _inner.Changed += OnInnerChanged;
    }

    /// <inheritdoc />
    public IReadOnlyList<ClosedTabEntry> Entries => _inner.Entries;

    /// <inheritdoc />
    public event EventHandler? Changed;

    /// <inheritdoc />
    public void Record(object item, int index, DateTimeOffset closedAt)
    {
        // Only shell tabs carry a comparison; any other item is ignored rather than recorded.
        if (item is not TabItemModel tab)
        {
            return;
        }

        try
        {
            ComparisonWindowContext? comparison = tab.Comparison;
            IComparisonResult? result = comparison?.Result;
            // A tab still comparing, or one that never compared, has no result and is not
            // recorded.
            if (comparison is null || result is null)
            {
                // Without a finished comparison there is nothing to rebuild the tab from.
                if (tab.Content is ComparisonTabContent)
                {
                    // Only comparison content is worth a warning; other tab contents have no
                    // comparison to begin with.
                    Log.Warn($"Tab '{tab.Header}' closed with its comparison already gone; it cannot be reopened");
                }

                return;
            }

            // Everything needed to reopen is captured now, because the tab itself is about to go
            // away.
            var closed = new ClosedComparison(
                tab.Header,
                tab.Icon,
                TabKinds.ForOutput(comparison.Context.OutputType),
                tab.OpenedAt,
                result,
                comparison.TempFiles,
                comparison.ViewerConfig,
                tab.CustomHeader);
            // The index lets the tabs layer remember where the tab sat in the strip.
            _inner.Record(closed, index, closedAt);
        }
        catch (Exception e)
        {
            // A tab close must not crash the app over bookkeeping.
            Log.Warn($"Tab '{tab.Header}' could not be recorded as recently closed", e);
        }
    }

    /// <inheritdoc />
    public void RecordAll(IEnumerable<object> tabs, DateTimeOffset closedAt)
    {
        // A null sequence is a caller error; null items inside it are tolerated by Record.
        ArgumentNullException.ThrowIfNull(tabs);

        // Farthest right first, so each insertion lands at the front of the list and
        // the composition keeps its left-to-right order once everything is in.
        List<object> ordered = tabs.ToList();
        // Example: tabs A, B, C are recorded as C, B, A, so the list reads A, B, C from the front.
        for (int i = ordered.Count - 1; i >= 0; i--)
        {
            Record(ordered[i], index: i, closedAt);
        }
    }

    /// <inheritdoc />
    public bool Remove(ClosedTabEntry entry) => _inner.Remove(entry);

    /// <summary>
    /// Forwarded in the same call, so subscribers see the change before the inner call returns.
    /// </summary>
    private void OnInnerChanged(object? sender, EventArgs e) => Changed?.Invoke(this, e);
}
