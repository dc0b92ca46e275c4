/*
 * Attached properties that, once IsEnabled is set on a TabablzControl, attach a private controller
 * that sizes the header tabs. While every tab fits at MinTabWidth, the tabs share the free header
 * width, clamped between MinTabWidth and MaxTabWidth. Otherwise the header takes the whole free
 * width, the tabs get one fixed width and the header scrolls sideways. The controller routes size,
 * collection, selection, mouse and drag events through InvalidateLayout, which merges bursts of
 * requests into one dispatcher pass. Results are published through the read-only IsOverflowing,
 * CanScrollLeft and CanScrollRight properties, and ScrollTabs steps the scroll to the next tab
 * edge.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Dragablz;
using log4net;

namespace Lornetec.CompareTool.CustomControls
{
    /// <summary>
    /// Grows tabs to fill the strip when they fit, scrolls when they do not.
    /// </summary>
    public static class AdaptiveTabStrip
    {
        /// <summary>
        /// Used only to report that the header Grid could not be found during initialisation.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AdaptiveTabStrip));

        /// <summary>
        /// Only a change to true on a TabablzControl has an effect: it creates and stores a
        /// controller when none is stored yet.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached(
                "IsEnabled",
                typeof(bool),
                typeof(AdaptiveTabStrip),
                new PropertyMetadata(false, OnEnabledChanged));

        /// <summary>
        /// Lower bound on tab width, and the per-tab width used to decide overflow; a change
        /// re-runs layout through the stored controller, if there is one.
        /// </summary>
        public static readonly DependencyProperty MinTabWidthProperty =
            DependencyProperty.RegisterAttached(
                "MinTabWidth",
                typeof(double),
                typeof(AdaptiveTabStrip),
                new PropertyMetadata(110d, OnLayoutPropertyChanged));

        /// <summary>
        /// Upper bound on tab width when the tabs fit; Layout raises it to MinTabWidth if it is set
        /// lower, so Clamp never gets an inverted range.
        /// </summary>
        public static readonly DependencyProperty MaxTabWidthProperty =
            DependencyProperty.RegisterAttached(
                "MaxTabWidth",
                typeof(double),
                typeof(AdaptiveTabStrip),
                new PropertyMetadata(312d, OnLayoutPropertyChanged));

        /// <summary>
        /// Marks header content whose width counts only while overflowing; an element counts as
        /// chrome if it or any visual descendant has this set. There is no change callback, so
        /// setting it does not re-run layout by itself.
        /// </summary>
        public static readonly DependencyProperty IsOverflowChromeProperty =
            DependencyProperty.RegisterAttached(
                "IsOverflowChrome",
                typeof(bool),
                typeof(AdaptiveTabStrip),
                new PropertyMetadata(false));

        /// <summary>
        /// Written only by SetOverflow through this private key, so bindings can read it but not
        /// set it.
        /// </summary>
        private static readonly DependencyPropertyKey IsOverflowingPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly(
                "IsOverflowing",
                typeof(bool),
                typeof(AdaptiveTabStrip),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsOverflowingProperty = IsOverflowingPropertyKey.DependencyProperty;

        /// <summary>
        /// Set by UpdateScrollState when the horizontal offset is more than one pixel from the left
        /// end.
        /// </summary>
        private static readonly DependencyPropertyKey CanScrollLeftPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly(
                "CanScrollLeft",
                typeof(bool),
                typeof(AdaptiveTabStrip),
                new PropertyMetadata(false));

        public static readonly DependencyProperty CanScrollLeftProperty = CanScrollLeftPropertyKey.DependencyProperty;

        /// <summary>
        /// Set by UpdateScrollState when the offset is more than one pixel short of
        /// ScrollableWidth.
        /// </summary>
        private static readonly DependencyPropertyKey CanScrollRightPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly(
                "CanScrollRight",
                typeof(bool),
                typeof(AdaptiveTabStrip),
                new PropertyMetadata(false));

        public static readonly DependencyProperty CanScrollRightProperty = CanScrollRightPropertyKey.DependencyProperty;

        /// <summary>
        /// Private slot holding the control's controller, which keeps it referenced and lets the
        /// static callbacks and ScrollTabs reach it; at most one is created per control.
        /// </summary>
        private static readonly DependencyProperty ControllerProperty = DependencyProperty.RegisterAttached(
            "Controller",
            typeof(TabStripOverflowController),
            typeof(AdaptiveTabStrip),
            new PropertyMetadata(null));

        public static void SetIsEnabled(DependencyObject d, bool value) => d.SetValue(IsEnabledProperty, value);

        public static bool GetIsEnabled(DependencyObject d) => (bool)d.GetValue(IsEnabledProperty);

        public static void SetMinTabWidth(DependencyObject d, double value) => d.SetValue(MinTabWidthProperty, value);

        public static double GetMinTabWidth(DependencyObject d) => (double)d.GetValue(MinTabWidthProperty);

        public static void SetMaxTabWidth(DependencyObject d, double value) => d.SetValue(MaxTabWidthProperty, value);

        public static double GetMaxTabWidth(DependencyObject d) => (double)d.GetValue(MaxTabWidthProperty);

        public static void SetIsOverflowChrome(DependencyObject d, bool value) => d.SetValue(IsOverflowChromeProperty, value);

        public static bool GetIsOverflowChrome(DependencyObject d) => (bool)d.GetValue(IsOverflowChromeProperty);

        public static bool GetIsOverflowing(DependencyObject d) => (bool)d.GetValue(IsOverflowingProperty);

        public static bool GetCanScrollLeft(DependencyObject d) => (bool)d.GetValue(CanScrollLeftProperty);

        public static bool GetCanScrollRight(DependencyObject d) => (bool)d.GetValue(CanScrollRightProperty);

        /// <summary>
        /// Does nothing when no controller is attached; a direction above zero scrolls right, while
        /// zero or below scrolls left.
        /// </summary>
        public static void ScrollTabs(DependencyObject d, int direction) =>
            (d.GetValue(ControllerProperty) as TabStripOverflowController)?.Scroll(direction);

        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool enabled && enabled && d is TabablzControl tabs && tabs.GetValue(ControllerProperty) == null)
            {
                tabs.SetValue(ControllerProperty, new TabStripOverflowController(tabs));
            }
        }

        private static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d.GetValue(ControllerProperty) as TabStripOverflowController)?.InvalidateLayout();
        }

        /// <summary>
        /// Holds the template parts it finds, plus flags that gate layout: relayoutPending merges
        /// requests, reorderInProgress defers layout until a drag ends, and
        /// widenTabsOnLayoutComplete freezes widths after a removal until the pointer leaves the
        /// header.
        /// </summary>
        private sealed class TabStripOverflowController
        {
            private readonly TabablzControl tabs;
            private DragablzItemsControl headerItemsControl;
            private Grid headerGrid;
            private ScrollViewer scrollViewer;
            private Panel suffixPanel;
            private bool initialised;
            private bool relayoutPending;
            private bool reorderInProgress;
            private bool relayoutAfterDrag;
            /// <summary>
            /// True after a tab is removed under the pointer; while set, Layout and
            /// UpdateScrollState return early, so the remaining tabs keep their widths.
            /// </summary>
            private bool widenTabsOnLayoutComplete;
            /// <summary>
            /// Last width that Layout gave to the tabs; it is zero until the first successful
            /// layout, which turns off the pinning path in TryPinCloseNeighbourWidth.
            /// </summary>
            private double settledTabWidth;

            public TabStripOverflowController(TabablzControl tabs)
            {
                this.tabs = tabs;

                // An already loaded control can be searched for template parts now; otherwise the
                // controller waits for Loaded.
                if (tabs.IsLoaded)
                {
                    Initialise();
                }
                else
                {
                    // Loaded can fire more than once; the initialised flag makes later calls
                    // return early.
                    tabs.Loaded += OnTabsLoaded;
                }
            }

            private void Initialise()
            {
                if (initialised)
                {
                    return;
                }

                // Forces the template to be applied so that FindName can find the header part.
                tabs.ApplyTemplate();
                headerItemsControl = (tabs.Template?.FindName("PART_HeaderItemsControl", tabs)) as DragablzItemsControl;

                if (headerItemsControl == null)
                {
                    // Retries at Loaded priority until the part exists; initialised stays false,
                    // so InvalidateLayout is ignored in the meantime.
                    tabs.Dispatcher.BeginInvoke(new Action(Initialise), System.Windows.Threading.DispatcherPriority.Loaded);
                    return;
                }

                // Searches the parents up to, but not including, the TabablzControl; the widths of
                // this Grid's other children are subtracted in Layout.
                headerGrid = FindAncestor<Grid>(headerItemsControl, tabs);
                if (headerGrid == null)
                {
                    Logger.Warn("AdaptiveTabStrip disabled: header Grid ancestor not found (template drift).");
                    // Returns without setting initialised, so the strip keeps its template sizing
                    // and no retry is scheduled.
                    return;
                }

                // Set before the final InvalidateLayout call, which would otherwise be ignored.
                initialised = true;

                // Removes any width cap so that the Width set in Layout takes full effect.
                headerItemsControl.MaxWidth = double.PositiveInfinity;
                tabs.SizeChanged += OnAvailableSpaceChanged;
                ((INotifyCollectionChanged)tabs.Items).CollectionChanged += OnTabsCollectionChanged;
                headerItemsControl.ItemContainerGenerator.StatusChanged += OnContainerStatusChanged;
                tabs.SelectionChanged += OnSelectionChanged;
                headerItemsControl.MouseLeave += OnHeaderMouseLeave;
                // handledEventsToo is true, so drags are tracked even when an item has already
                // handled the event.
                tabs.AddHandler(DragablzItem.DragStarted, new DragablzDragStartedEventHandler(OnItemDragStarted), true);
                tabs.AddHandler(DragablzItem.DragCompleted, new DragablzDragCompletedEventHandler(OnItemDragCompleted), true);

                // Each other Grid child reduces the space left for tabs, so a change in its size
                // asks for a new layout.
                foreach (object child in headerGrid.Children)
                {
                    if (child is FrameworkElement fe && !ReferenceEquals(fe, headerItemsControl))
                    {
                        fe.SizeChanged += OnContentSizeChanged;
                    }
                }

                // The suffix is kept as a Panel when it is one, so that Layout can measure its
                // children one by one.
                if (tabs.HeaderSuffixContent is FrameworkElement suffix)
                {
                    suffix.SizeChanged += OnContentSizeChanged;
                    suffixPanel = suffix as Panel;
                }

                if (tabs.HeaderPrefixContent is FrameworkElement prefix)
                {
                    prefix.SizeChanged += OnContentSizeChanged;
                }

                InvalidateLayout();
            }

            private void OnItemDragCompleted(object sender, EventArgs e)
            {
                reorderInProgress = false;

                // A layout that Layout skipped during the drag is run now.
                if (relayoutAfterDrag)
                {
                    relayoutAfterDrag = false;
                    InvalidateLayout();
                }
            }

            private void OnTabsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                // Any change to the items clears the drag flags, so a stale reorder state cannot
                // block later layouts.
                reorderInProgress = false;
                relayoutAfterDrag = false;

                // After a removal under the pointer, widths stay fixed until the pointer leaves;
                // otherwise tabs are resized at once.
                if (TryPinCloseNeighbourWidth(e))
                {
                    return;
                }

                widenTabsOnLayoutComplete = false;
                InvalidateLayout();
            }

            /// <summary>
            /// Applies only to a Remove after a prior layout, with the header found and the pointer
            /// over it, and only if a tab now sits at the removed index. For example, removing
            /// index 2 of 4 leaves 3 items and 2 &lt; 3, so widths are pinned; removing index 3 of
            /// 4 returns false.
            /// </summary>
            private bool TryPinCloseNeighbourWidth(NotifyCollectionChangedEventArgs e)
            {
                if (e.Action != NotifyCollectionChangedAction.Remove
                    || settledTabWidth <= 0
                    || headerItemsControl == null
                    || !headerItemsControl.IsMouseOver)
                {
                    return false;
                }

                int remainingItems = tabs.Items.Count;
                if (remainingItems == 0 || e.OldStartingIndex >= remainingItems)
                {
                    return false;
                }

                // Stays set until CommitWidenTabsIfPending, a resize or a non-pinned collection
                // change clears it.
                widenTabsOnLayoutComplete = true;
                // When overflowing, the header already spans the free width, so only the
                // non-overflow case needs the header shrunk.
                if (!GetIsOverflowing(tabs))
                {
                    PinHeaderWidthForNaturalOrder(remainingItems);
                }

                return true;
            }

            /// <summary>
            /// Sets the header to exactly the remaining tabs at settledTabWidth plus the
            /// ScrollViewer frame; for example, 3 tabs at 150 with a 2-pixel frame gives 452.
            /// </summary>
            private void PinHeaderWidthForNaturalOrder(int tabCount)
            {
                if (headerItemsControl == null)
                {
                    return;
                }

                // The frame is the part of the header width that is not viewport; it is zero
                // before a ScrollViewer has been found.
                double scrollFrame = scrollViewer == null
                    ? 0
                    : Math.Max(0, headerItemsControl.ActualWidth - scrollViewer.ViewportWidth);

                headerItemsControl.SetCurrentValue(FrameworkElement.WidthProperty, tabCount * settledTabWidth + scrollFrame);
            }

            /// <summary>
            /// Runs on mouse leave: it lifts the freeze and lets the tabs grow into the freed
            /// space.
            /// </summary>
            private void CommitWidenTabsIfPending()
            {
                if (!widenTabsOnLayoutComplete)
                {
                    return;
                }

                widenTabsOnLayoutComplete = false;
                InvalidateLayout();
            }

            /// <summary>
            /// Ignored before initialisation and while a pass is already queued, so a burst of
            /// events leads to one Layout call at Render priority.
            /// </summary>
            public void InvalidateLayout()
            {
                if (relayoutPending || !initialised)
                {
                    return;
                }

                relayoutPending = true;
                tabs.Dispatcher.BeginInvoke(
                    new Action(RunPendingLayout),
                    System.Windows.Threading.DispatcherPriority.Render);
            }

            /// <summary>
            /// Skips work when parts are missing or widths are frozen, and during a drag, where it
            /// sets relayoutAfterDrag instead.
            /// </summary>
            private void Layout()
            {
                if (headerItemsControl == null || headerGrid == null)
                {
                    return;
                }

                if (widenTabsOnLayoutComplete)
                {
                    return;
                }

                if (reorderInProgress)
                {
                    relayoutAfterDrag = true;
                    return;
                }

                EnsureScrollViewer();

                int tabCount = headerItemsControl.Items.Count;

                if (tabCount == 0)
                {
                    // With no tabs only the overflow flag is reset; the header width is left as it
                    // was.
                    SetOverflow(false);
                    return;
                }

                // The ScrollViewer may not exist yet; a later container status change or size
                // change asks for another pass.
                if (scrollViewer == null)
                {
                    return;
                }

                // Two totals of the other header content: one that includes overflow chrome, used
                // when overflowing, and one that leaves it out, used when the tabs fit.
                double measuredLayoutWidth = 0;
                double measuredLayoutWidthWithoutOverflowChrome = 0;
                foreach (object child in headerGrid.Children)
                {
                    if (child is FrameworkElement fe && !ReferenceEquals(fe, headerItemsControl))
                    {
                        // The Grid child that holds the suffix Panel is measured through the
                        // Panel's children, so chrome buttons inside it can be counted or left out
                        // one by one.
                        if (suffixPanel != null && fe.IsAncestorOf(suffixPanel))
                        {
                            measuredLayoutWidth += SumSuffixButtonWidths(suffixPanel, includeCollapsed: true);
                            measuredLayoutWidthWithoutOverflowChrome += SumSuffixButtonWidths(suffixPanel, includeCollapsed: false);
                        }
                        else
                        {
                            measuredLayoutWidth += fe.DesiredSize.Width;
                            if (!ContainsOverflowChrome(fe))
                            {
                                measuredLayoutWidthWithoutOverflowChrome += fe.DesiredSize.Width;
                            }
                        }
                    }
                }

                // Header width taken up by the ScrollViewer frame rather than by the viewport,
                // never below zero.
                double scrollFrame = Math.Max(0, headerItemsControl.ActualWidth - scrollViewer.ViewportWidth);
                double minTabWidth = GetMinTabWidth(tabs);
                double maxTabWidth = Math.Max(minTabWidth, GetMaxTabWidth(tabs));

                // Overflow is judged against the space without chrome, with half a pixel of slack
                // for rounding. For example, with a header of 800, other content of 100 and no
                // frame, 6 tabs at 110 need 660 and fit within 700.5, while 7 need 770 and
                // overflow.
                bool overflow = tabCount * minTabWidth
                    > headerGrid.ActualWidth - measuredLayoutWidthWithoutOverflowChrome - scrollFrame + 0.5;
                // When overflowing, chrome widths are subtracted too, because that content is then
                // counted as taking space.
                double availableArea = headerGrid.ActualWidth - (overflow ? measuredLayoutWidth : measuredLayoutWidthWithoutOverflowChrome) - scrollFrame;

                // Other content fills the whole row, so the widths and the overflow flag stay as
                // they were.
                if (availableArea <= 0)
                {
                    return;
                }

                double tabWidth;

                if (overflow)
                {
                    // As many min-width tabs as fit, then widened evenly to fill the area; for
                    // example, an area of 650 with a minimum of 110 fits 5 tabs, each 130 wide.
                    int maxTabsOnRow = Math.Max(1, (int)Math.Floor(availableArea / minTabWidth));
                    tabWidth = Math.Max(minTabWidth, Math.Floor(availableArea / maxTabsOnRow));
                }
                else
                {
                    // The area is shared equally, floored to whole pixels and clamped; for
                    // example, 700 over 4 tabs gives 175, while 2 tabs would get 350, which is
                    // capped at the 312 default.
                    tabWidth = Math.Clamp(Math.Floor(availableArea / tabCount), minTabWidth, maxTabWidth);
                }

                // Remembered so that the header width can be pinned after a removal.
                settledTabWidth = tabWidth;

                // When overflowing, the header takes the whole area and the viewport clips the
                // extra tabs; otherwise it wraps the tabs exactly, and any leftover pixels fall
                // outside it.
                headerItemsControl.SetCurrentValue(FrameworkElement.WidthProperty, (overflow ? availableArea : tabCount * tabWidth) + scrollFrame);

                for (int i = 0; i < tabCount; i++)
                {
                    // Only containers that already exist are sized; later generation raises
                    // StatusChanged, which leads to another layout.
                    if (headerItemsControl.ItemContainerGenerator.ContainerFromIndex(i) is DragablzItem item)
                    {
                        item.SetCurrentValue(FrameworkElement.WidthProperty, tabWidth);
                    }
                }

                SetOverflow(overflow);

                if (!overflow)
                {
                    // All tabs fit, so any earlier scroll position is reset.
                    scrollViewer.ScrollToHorizontalOffset(0);
                }

                UpdateScrollState();
            }

            /// <summary>
            /// With includeCollapsed true every child is counted; with false, children that are or
            /// contain overflow chrome are left out.
            /// </summary>
            private static double SumSuffixButtonWidths(Panel suffix, bool includeCollapsed)
            {
                double width = 0;
                foreach (UIElement child in suffix.Children)
                {
                    if (includeCollapsed || !ContainsOverflowChrome(child))
                    {
                        width += child.DesiredSize.Width;
                    }
                }

                return width;
            }

            /// <summary>
            /// Searches the element and its visual descendants, recursively, for IsOverflowChrome
            /// set to true.
            /// </summary>
            private static bool ContainsOverflowChrome(DependencyObject element)
            {
                if (GetIsOverflowChrome(element))
                {
                    return true;
                }

                int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(element);
                for (int i = 0; i < count; i++)
                {
                    if (ContainsOverflowChrome(System.Windows.Media.VisualTreeHelper.GetChild(element, i)))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// A new overflow state changes which chrome widths count, so another layout is queued
            /// at Loaded priority to measure again once the new state has taken effect.
            /// </summary>
            private void SetOverflow(bool value)
            {
                if (GetIsOverflowing(tabs) == value)
                {
                    return;
                }

                tabs.SetValue(IsOverflowingPropertyKey, value);
                tabs.Dispatcher.BeginInvoke(new Action(InvalidateLayout), System.Windows.Threading.DispatcherPriority.Loaded);
            }

            private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                // SelectionChanged bubbles up from nested selectors; only the tab control's own
                // selection is handled.
                if (!ReferenceEquals(e.OriginalSource, tabs))
                {
                    return;
                }

                // Deferred so that it runs after the selection change has been processed.
                tabs.Dispatcher.BeginInvoke(new Action(BringSelectedTabIntoView), System.Windows.Threading.DispatcherPriority.Loaded);
            }

            /// <summary>
            /// Finds the first ScrollViewer inside the header once, hides its scrollbar because
            /// scrolling goes through ScrollTabs, and hooks its events for scroll state and
            /// relayout.
            /// </summary>
            private void EnsureScrollViewer()
            {
                if (scrollViewer != null || headerItemsControl == null)
                {
                    return;
                }

                scrollViewer = FindDescendant<ScrollViewer>(headerItemsControl);
                if (scrollViewer == null)
                {
                    return;
                }

                scrollViewer.SetCurrentValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Hidden);
                scrollViewer.ScrollChanged += OnScrollChanged;
                scrollViewer.SizeChanged += OnScrollViewerMetricsChanged;
            }

            /// <summary>
            /// Scrolls by the smallest step that fully shows the next clipped tab. For example,
            /// with a 500-wide viewport and a tab spanning 440 to 570, scrolling right moves by 70;
            /// a tab starting at -90 makes a left scroll move by -90.
            /// </summary>
            public void Scroll(int direction)
            {
                EnsureScrollViewer();

                if (scrollViewer == null || headerItemsControl == null)
                {
                    return;
                }

                ScrollViewer sv = scrollViewer;
                double viewport = sv.ViewportWidth;
                double? step = null;

                int count = headerItemsControl.Items.Count;
                for (int i = 0; i < count; i++)
                {
                    if (!(headerItemsControl.ItemContainerGenerator.ContainerFromIndex(i) is DragablzItem item))
                    {
                        continue;
                    }

                    // The position is measured relative to the ScrollViewer, so 0 is the visible
                    // left edge and the one-pixel margins ignore rounding.
                    double left = item.TranslatePoint(new Point(0, 0), sv).X;
                    double right = left + item.ActualWidth;

                    if (direction > 0)
                    {
                        if (right > viewport + 1 && (!step.HasValue || right - viewport < step.Value))
                        {
                            step = right - viewport;
                        }
                    }
                    else if (left < -1 && (!step.HasValue || left > step.Value))
                    {
                        step = left;
                    }
                }

                if (step.HasValue)
                {
                    // Clamped to the scrollable range; with no candidate, nothing is clipped on
                    // that side and nothing happens.
                    sv.ScrollToHorizontalOffset(Math.Clamp(sv.HorizontalOffset + step.Value, 0, sv.ScrollableWidth));
                }
            }

            /// <summary>
            /// Left unchanged while widths are frozen after a removal.
            /// </summary>
            private void UpdateScrollState()
            {
                if (widenTabsOnLayoutComplete)
                {
                    return;
                }

                ScrollViewer sv = scrollViewer;
                tabs.SetValue(CanScrollLeftPropertyKey, sv != null && sv.HorizontalOffset > 1);
                tabs.SetValue(CanScrollRightPropertyKey, sv != null && sv.HorizontalOffset < sv.ScrollableWidth - 1);
            }

            /// <summary>
            /// Walks the visual parents, starting above start, and stops at boundary without
            /// testing it; returns null if there is no match.
            /// </summary>
            private static T FindAncestor<T>(DependencyObject start, DependencyObject boundary)
                where T : DependencyObject
            {
                DependencyObject current = System.Windows.Media.VisualTreeHelper.GetParent(start);
                while (current != null && !ReferenceEquals(current, boundary))
                {
                    if (current is T typed)
                    {
                        return typed;
                    }

                    current = System.Windows.Media.VisualTreeHelper.GetParent(current);
                }

                return null;
            }

            /// <summary>
            /// Depth-first search in child order; returns the first T found, which may lie deep in
            /// an early branch rather than being the shallowest one.
            /// </summary>
            private static T FindDescendant<T>(DependencyObject root)
                where T : DependencyObject
            {
                int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(root);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(root, i);
                    if (child is T typed)
                    {
                        return typed;
                    }

                    T deeper = FindDescendant<T>(child);
                    if (deeper != null)
                    {
                        return deeper;
                    }
                }

                return null;
            }

            private void OnTabsLoaded(object sender, RoutedEventArgs e)
            {
                Initialise();
            }

            private void OnAvailableSpaceChanged(object sender, SizeChangedEventArgs e)
            {
                // A resize lifts the freeze after a removal, because the pinned widths no longer
                // match the space.
                widenTabsOnLayoutComplete = false;
                InvalidateLayout();
            }

            private void OnContainerStatusChanged(object sender, EventArgs e)
            {
                InvalidateLayout();
            }

            private void OnHeaderMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
            {
                CommitWidenTabsIfPending();
            }

            private void OnItemDragStarted(object sender, DragablzDragStartedEventArgs e)
            {
                reorderInProgress = true;
            }

            private void OnContentSizeChanged(object sender, SizeChangedEventArgs e)
            {
                InvalidateLayout();
            }

            private void RunPendingLayout()
            {
                // Cleared before Layout runs, so requests made during Layout queue a fresh pass.
                relayoutPending = false;
                Layout();
            }

            private void BringSelectedTabIntoView()
            {
                // When not overflowing, every tab is visible, so the offset is simply reset.
                if (!GetIsOverflowing(tabs))
                {
                    scrollViewer?.ScrollToHorizontalOffset(0);
                    return;
                }

                object selected = tabs.SelectedItem;
                if (selected != null)
                {
                    (headerItemsControl?.ItemContainerGenerator.ContainerFromItem(selected) as FrameworkElement)?.BringIntoView();
                }
            }

            private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
            {
                UpdateScrollState();
            }

            private void OnScrollViewerMetricsChanged(object sender, SizeChangedEventArgs e)
            {
                InvalidateLayout();
            }
        }
    }
}
