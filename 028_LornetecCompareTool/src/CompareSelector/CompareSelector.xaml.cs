/*
 * Sizes and places a recent-files pane beside the selector in the root grid. The layout is
 * recomputed whenever the grid or the pane changes size, or the pane is shown or hidden. The pane
 * is docked in its own grid column. It is flagged as overlapping the selector when the room left
 * beside the selector's 700 minimum is smaller than pane plus tab.
 */
using System.Windows.Controls;
using Autofac;
using Lornetec.CompareTool.CompareSelector.MultiplePairsUi;
using Lornetec.CompareTool.CompareSelector.RecentDocuments;
using Lornetec.CompareTool.CustomControls;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard;
using Lornetec.Dms.Local;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.WebFrame;
using System;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// Interaction logic for CompareSelector.xaml
/// </summary>
public partial class CompareSelector : UserControl
{
    public CompareSelector(CompareSelectorViewModel viewModel)
    {
        InitializeComponent();

        // The view model comes in through the constructor and becomes the DataContext for the XAML
        // bindings.
        DataContext = viewModel;
    }

    private void RootGrid_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
    {
        RecalculateRecentFilesPaneReveal();
    }

    private void RecentFilesPane_OnIsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        RecalculateRecentFilesPaneReveal();
    }

    private void RecentFilesPane_OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
    {
        RecalculateRecentFilesPaneReveal();
    }

    private void RecalculateRecentFilesPaneReveal()
    {
        const double selectorMinWidth = 700;
        const double paneHoverMinWidth = 360;
        const double tabReveal = 0.33;

        // Caps the pane at the smaller of 75% of the grid and the grid minus 700, but never below
        // 360: a 1200-wide grid gives min(900, 500) = 500, a 900-wide grid gives min(675, 200) =
        // 200, raised to 360.
        RecentFilesPane.MaxWidth = Math.Max(paneHoverMinWidth, Math.Min(RootGrid.ActualWidth * 0.75, RootGrid.ActualWidth - selectorMinWidth));

        // A hidden pane takes no room: the column falls back to Auto and the spacer and tab margin
        // are cleared.
        if (!RecentFilesPane.IsVisible)
        {
            RecentFilesPane.IsOverlappingSelector = false;
            RecentFilesPaneSpacer.Width = 0;
            RecentFilesPaneColumn.Width = System.Windows.GridLength.Auto;
            RecentFilesPaneTab.Margin = new System.Windows.Thickness(0);
            return;
        }

        var paneWidth = RecentFilesPane.ActualWidth;
        // Before the first layout pass ActualWidth is 0, so the set Width is used, or MinWidth
        // when Width is NaN (auto).
        if (paneWidth <= 0)
        {
            paneWidth = double.IsNaN(RecentFilesPane.Width) ? RecentFilesPane.MinWidth : RecentFilesPane.Width;
        }

        var tabWidth = RecentFilesPaneTab.ActualWidth;
        if (tabWidth <= 0)
        {
            tabWidth = double.IsNaN(RecentFilesPaneTab.Width) ? 0 : RecentFilesPaneTab.Width;
        }

        // Hover expands the pane from left: total layout footprint = pane + tab.
        var overlayFootprint = paneWidth + tabWidth - 1;
        // Docked: the pane plus a "tabReveal" fraction of the tab, limited by the space left beside the selector.
        var dockedReveal = Math.Min(paneWidth + (tabWidth * tabReveal), Math.Max(0, RootGrid.ActualWidth - selectorMinWidth));

        // Example: a 1000 grid, 400 pane and 30 tab leave 300 beside the selector, less than the
        // 429 footprint, so the pane overlaps and dockedReveal is min(409.9, 300) = 300; a 1200
        // grid leaves 500, which fits, so the pane docks at 409.9.
        var overlay = Math.Max(0, RootGrid.ActualWidth - selectorMinWidth) < overlayFootprint;
        RecentFilesPane.IsOverlappingSelector = overlay;
        RecentFilesPaneSpacer.Width = dockedReveal;
        RecentFilesPaneColumn.Width = new System.Windows.GridLength(dockedReveal);
        // The right margin of one less than the pane width offsets the tab by the pane's width.
        RecentFilesPaneTab.Margin = new System.Windows.Thickness(0, 0, Math.Max(0, paneWidth - 1), 0);
    }
}
