using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.Shell.Content;
using Lornetec.Tabs.Avalonia.Menu;

namespace Lornetec.CompareTool.Shell;

/// <summary>
///     The tab model's side of the native tab menu: describes the open tabs, the
///     recently-closed ones, and offers a preview for the comparisons among them.
/// </summary>
/// <remarks>
///     The native vocabulary -- tab kinds, icons, changed pages -- lives here by design.
///     The tabs layer only carries whatever this returns.
/// </remarks>
public sealed class ShellTabMenuInfoProvider : ITabMenuInfoProvider
{
    /// <summary>The one provider instance; it holds no state.</summary>
    public static readonly ShellTabMenuInfoProvider Instance = new();

    // Kept out of the formatting below so the resource keys don't read as text to print.
    private static readonly System.Text.CompositeFormat ChangedPages =
        System.Text.CompositeFormat.Parse(Culture.Shared.TabMenu_ChangedPages);

    /// <summary>
    /// Parsed once; the caption picks between this and the singular format by count.
    /// </summary>
    private static readonly System.Text.CompositeFormat ChangedPagesPlural =
        System.Text.CompositeFormat.Parse(Culture.Shared.TabMenu_ChangedPages_Plural);

    /// <inheritdoc />
    public TabMenuItemInfo GetInfo(object item) => item switch
    {
        TabItemModel tab => new TabMenuItemInfo(
            tab.Header,
            KindName(tab.Kind, tab),
            tab.OpenedAt,
            IconImage: TabIcons.Image(tab.Icon)),

        ClosedComparison closed => new TabMenuItemInfo(
            closed.Title,
            KindName(closed.Kind, tab: null),
            closed.OpenedAt,
            IconImage: TabIcons.Image(closed.Icon)),

        _ => new TabMenuItemInfo(
            item?.ToString() ?? string.Empty,
            null,
            OpenedAt: null,
            IconImage: null),
    };

    /// <inheritdoc />
    public TabMenuPreview? GetPreview(object item)
    {
        // Only open tabs with a comparison get a preview; closed entries and other tabs return
        // null, so no preview is shown.
        if (item is not TabItemModel { Comparison: { } comparison })
        {
            return null;
        }

        // There is no image, only the caption, which may itself be null.
        return new TabMenuPreview(
            Thumbnail: null,
            Detail: ChangedPagesCaption(comparison));
    }

    /// <summary>
    ///     The number of changed pages, phrased the way the preview caption shows it.
    /// </summary>
    /// <returns>
    ///     The caption text, or <c>null</c> when the comparison's changed pages are not
    ///     known and there is nothing to say.
    /// </returns>
    private static string? ChangedPagesCaption(ComparisonWindowContext comparison)
    {
        // Null means the changed pages are unknown, which is different from a comparison with zero
        // changed pages.
        IEnumerable<int>? pages = comparison.ChangedPagesList;
        if (pages is null)
        {
            return null;
        }

        // The sequence is counted once; zero takes the plural format, as in "0 pages".
        int count = pages.Count();
        return string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            count == 1 ? ChangedPages : ChangedPagesPlural,
            count);
    }

    /// <summary>
    ///     What a tab of the given kind is called, and -- for a WebFrame tab -- the label
    ///     its content gives.
    /// </summary>
    private static string? KindName(TabKind kind, TabItemModel? tab) => kind switch
    {
        TabKind.CompareSelector => Culture.Shared.TabMenu_Kind_CompareSelector,
        TabKind.Comparing or TabKind.BulkComparing => Culture.CompareSelector.CompareButton_Comparing,
        TabKind.DirectExport => Culture.Shared.TabMenu_Kind_DirectExport,
        TabKind.SideBySide => Culture.Shared.TabMenu_Kind_SideBySide,
        TabKind.Redline => Culture.Shared.Redline,
        TabKind.CombinedTable => Culture.Shared.TabMenu_Kind_CombinedTable,
        TabKind.Settings => Culture.Shared.Settings,
        TabKind.WebFrame => (tab?.Content as NativeTabContentBase)?.KindLabel,
        TabKind.Unknown => Culture.Shared.Comparison,
        _ => null,
    };
}
