using System;
using System.Collections;
using System.Linq;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.VisualTree;
using Lornetec.Tabs.Avalonia.Controls;
using Lornetec.Tabs.Avalonia.Menu;
using Lornetec.Tabs.Avalonia.Platform;
using Lornetec.Tabs.Avalonia.Reorder;

namespace Lornetec.Tabs.Avalonia;

/// <summary>
/// The tab strip: a <see cref="TabStripListBox"/> over <see cref="ItemsSource"/> laid out by a
/// <see cref="TabStripPanel"/>, with drag reordering, tear-off into host windows and docking
/// between strips of one <see cref="Partition"/> (driven by <see cref="TabDragReorderController"/>),
/// a floating ghost for incoming tabs, and the close/restore operations of the All tabs menu.
/// </summary>
public class TabsControl : TemplatedControl
{
    /// <summary>The template part hosting the tabs.</summary>
    private const string StripPartName = "PART_Strip";

    /// <summary>The non-hit-testable layer above the strip that carries the drop ghost.</summary>
    private const string GhostLayerPartName = "PART_GhostLayer";

    public static readonly StyledProperty<IList?> ItemsSourceProperty =
        AvaloniaProperty.Register<TabsControl, IList?>(nameof(ItemsSource));

    public static readonly StyledProperty<object?> SelectedItemProperty =
        AvaloniaProperty.Register<TabsControl, object?>(nameof(SelectedItem), defaultBindingMode: BindingMode.TwoWay);

    public static readonly StyledProperty<IDataTemplate?> HeaderTemplateProperty =
        AvaloniaProperty.Register<TabsControl, IDataTemplate?>(nameof(HeaderTemplate));

    private static readonly ITabMenuInfoProvider DefaultMenuInfoProvider = new ItemTextMenuInfoProvider();

    private TabDragReorderController? _dragController;
    private ListBox? _strip;
    private Panel? _ghostLayer;
    private TabGhostPresenter? _ghost;

    static TabsControl()
    {
        // The control ships its own template; a theme may still replace it as long as it keeps the
        // strip part.
        TemplateProperty.OverrideDefaultValue<TabsControl>(new FuncControlTemplate<TabsControl>(BuildTemplate));
    }

    /// <summary>The tabs; the drag, dock and menu operations move items inside this list.</summary>
    public IList? ItemsSource
    {
        get => GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public object? SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    /// <summary>Builds a tab's header; also carried to another strip for its drop ghost.</summary>
    public IDataTemplate? HeaderTemplate
    {
        get => GetValue(HeaderTemplateProperty);
        set => SetValue(HeaderTemplateProperty, value);
    }

    /// <summary>Only strips with the same partition (compared ordinally) exchange tabs.</summary>
    public string? Partition { get; set; }

    /// <summary>Supplies host windows for tear-off; without one, tabs cannot leave their window.</summary>
    public ITabWindowFactory? WindowFactory { get; set; }

    /// <summary>An extra drop region of this control's window that docks into this strip.</summary>
    public Control? DockZone { get; set; }

    /// <summary>Where tabs closed from this control are recorded and restored from.</summary>
    public IRecentlyClosedTabs RecentlyClosed { get; set; } = new RecentlyClosedTabList();

    /// <summary>Asked before a tab closes; setting <see cref="TabClosingEventArgs.Cancel"/> keeps it open.</summary>
    public TabClosingCallback? ClosingItemCallback { get; set; }

    /// <summary>Recreates the item a recently closed entry restores; without one the entry's own item returns.</summary>
    public TabRestoreCallback? RestoringClosedItemCallback { get; set; }

    /// <summary>Menu metadata for the tabs; null falls back to the items' text.</summary>
    public ITabMenuInfoProvider? TabMenuInfoProvider { get; set; }

    public TabMenuStrings MenuStrings { get; set; } = TabMenuStrings.Default;

    /// <summary>The All tabs menu's footer action; null hides the footer.</summary>
    public ICommand? MenuFooterCommand { get; set; }

    public string? MenuFooterHeader { get; set; }

    public string? MenuFooterAutomationName { get; set; }

    public event EventHandler<DragStateChangedEventArgs>? DragStateChanged;

    public event EventHandler<TabTornOffEventArgs>? TabTornOff;

    public event EventHandler<TabDockedIntoEventArgs>? TabDockedInto;

    public event EventHandler<TabsDockedIntoEventArgs>? TabsDockedInto;

    /// <summary>The platform services the drag choreographies run on; replaceable for tests.</summary>
    internal ITabDragPlatform DragPlatform { get; set; } = new DefaultTabDragPlatform();

    /// <summary>The strip's items panel, once it has attached itself.</summary>
    internal TabStripPanel? StripPanel { get; private set; }

    internal ITabMenuInfoProvider EffectiveMenuInfoProvider => TabMenuInfoProvider ?? DefaultMenuInfoProvider;

    /// <summary>The first tab's container, where the carrier window measures its tab origin.</summary>
    internal Control? FirstTabContainer => _strip?.ContainerFromIndex(0);

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        HideGhost();
        _ghostLayer = e.NameScope.Find<Panel>(GhostLayerPartName);
        var strip = e.NameScope.Find<ListBox>(StripPartName);
        if (ReferenceEquals(strip, _strip))
        {
            return;
        }

        // A strip left behind by an earlier template unhooks its controller when it leaves the
        // visual tree.
        _strip = strip;
        _dragController = strip is null ? null : TabDragReorderController.Attach(this, strip);
    }

    internal void AttachStripPanel(TabStripPanel panel) => StripPanel = panel;

    internal void DetachStripPanel(TabStripPanel panel)
    {
        if (ReferenceEquals(StripPanel, panel))
        {
            StripPanel = null;
        }
    }

    /// <summary>Moves a tab inside <see cref="ItemsSource"/>, keeping the selected tab selected.</summary>
    internal void MoveItem(int fromIndex, int toIndex)
    {
        if (ItemsSource is not { } list)
        {
            return;
        }

        var selected = SelectedItem;
        TabItemsMover.Move(list, fromIndex, toIndex);
        if (selected is not null && !Equals(SelectedItem, selected))
        {
            SelectedItem = selected;
        }
    }

    // ---- Incoming drop preview (this control as the drop target) ---------------------------

    internal int BeginDropPreview(object item, IDataTemplate? header, PixelPoint screen, Point tabGrabOffset,
        bool ghost, int incoming)
        => _dragController is ITabDropTarget target
            ? target.BeginPreview(item, header, screen, tabGrabOffset, ghost, incoming)
            : ITabDropTarget.NoPreview;

    internal int UpdateDropPreview(PixelPoint screen)
        => _dragController is ITabDropTarget target ? target.UpdatePreview(screen) : ITabDropTarget.NoPreview;

    internal void EndDropPreview()
    {
        if (_dragController is ITabDropTarget target)
        {
            target.EndPreview();
        }
    }

    /// <summary>Ends the preview and returns where the tab lands; without a strip it appends.</summary>
    internal PreviewCommit CommitDropPreview()
        => _dragController is ITabDropTarget target
            ? target.CommitPreview()
            : new PreviewCommit(ItemsSource?.Count ?? 0);

    // ---- Ghost ------------------------------------------------------------------------------

    /// <summary>Shows a ghost of an incoming tab built from <paramref name="header"/> (or this
    /// control's own header template); false when none can be built.</summary>
    internal bool ShowGhost(object item, IDataTemplate? header)
    {
        HideGhost();
        var template = header ?? HeaderTemplate;
        if (_ghostLayer is null || template is null)
        {
            return false;
        }

        _ghost = TabGhostPresenter.TryCreate(item, template);
        if (_ghost is null)
        {
            return false;
        }

        _ghostLayer.Children.Add(_ghost);
        return true;
    }

    /// <summary>Places the ghost at a content-coordinate left edge of the strip, at the given width.</summary>
    internal void MoveGhost(double contentLeft, double width)
    {
        if (_ghost is null || _ghostLayer is null)
        {
            return;
        }

        var origin = new Point(contentLeft, 0);
        if (StripPanel is { } panel)
        {
            // Content coordinates scroll with the strip; the layer does not.
            origin = panel.TranslatePoint(new Point(panel.ContentToViewport(contentLeft), 0), _ghostLayer)
                     ?? origin;
        }

        _ghost.MoveTo(origin, width);
    }

    internal void HideGhost()
    {
        if (_ghost is null)
        {
            return;
        }

        _ghostLayer?.Children.Remove(_ghost);
        _ghost = null;
    }

    // ---- Events -----------------------------------------------------------------------------

    internal void RaiseDragStateChanged(DragStateChangedEventArgs args) => DragStateChanged?.Invoke(this, args);

    internal void RaiseTabTornOff(TabTornOffEventArgs args) => TabTornOff?.Invoke(this, args);

    internal void RaiseTabDockedInto(TabDockedIntoEventArgs args) => TabDockedInto?.Invoke(this, args);

    internal void RaiseTabsDockedInto(TabsDockedIntoEventArgs args) => TabsDockedInto?.Invoke(this, args);

    // ---- Menu operations --------------------------------------------------------------------

    /// <summary>
    /// Closes an open tab from the menu: the closing callback may cancel; otherwise the tab leaves
    /// <see cref="ItemsSource"/>, its neighbour takes the selection when it was selected, and it is
    /// recorded in <see cref="RecentlyClosed"/>.
    /// </summary>
    internal void CloseItemFromMenu(object item)
    {
        if (ItemsSource is not { } list || list.IndexOf(item) is var index and < 0)
        {
            return;
        }

        var args = new TabClosingEventArgs(item);
        ClosingItemCallback?.Invoke(args);
        if (args.Cancel)
        {
            return;
        }

        // The callback may have changed the list; the tab is removed where it is now.
        index = list.IndexOf(item);
        if (index < 0)
        {
            return;
        }

        var wasSelected = Equals(SelectedItem, item);
        list.RemoveAt(index);
        if (wasSelected)
        {
            SelectedItem = TabSelection.NeighborAfterRemoval(list, index);
        }

        RecentlyClosed.Record(item, index, DateTimeOffset.Now);
    }

    /// <summary>
    /// Reopens a recently closed tab at its old position (clamped to the list) and selects it.
    /// An entry the store no longer holds is not restored twice.
    /// </summary>
    internal void RestoreClosedTab(ClosedTabEntry entry)
    {
        if (ItemsSource is not { } list || !RecentlyClosed.Remove(entry))
        {
            return;
        }

        var item = RestoringClosedItemCallback is { } restore ? restore(entry) : entry.Item;
        list.Insert(Math.Clamp(entry.Index, 0, list.Count), item);
        SelectedItem = item;
    }

    private ICommand? _closeCommand;
    private double? _minTabWidth;
    private double? _maxTabWidth;

    /// <summary>
    /// Closes the tab given as the parameter the way the menu does: the closing callback may cancel,
    /// otherwise the tab leaves the list and is recorded in <see cref="RecentlyClosed"/>.
    /// </summary>
    public ICommand CloseCommand => _closeCommand ??= new RelayCommand(item =>
    {
        if (item is not null)
        {
            CloseItemFromMenu(item);
        }
    });

    /// <summary>
    /// Reopens the most recently closed tab. Returns false when there is none (or no list to put it in).
    /// </summary>
    public bool RestoreLastClosedTab()
    {
        if (ItemsSource is not { } list || RecentlyClosed.Entries.Count == 0)
        {
            return false;
        }

        var count = list.Count;
        RestoreClosedTab(RecentlyClosed.Entries[0]);
        return list.Count > count;
    }

    /// <summary>The narrowest a tab gets before the strip overflows; the panel's default until set.</summary>
    public double MinTabWidth
    {
        get => _minTabWidth ?? StripPanel?.MinTabWidth ?? TabStripPanel.MinTabWidthProperty.GetDefaultValue(typeof(TabStripPanel));
        set
        {
            _minTabWidth = value;
            InvalidateMeasure();
        }
    }

    /// <summary>The widest a tab gets; the panel's default until set.</summary>
    public double MaxTabWidth
    {
        get => _maxTabWidth ?? StripPanel?.MaxTabWidth ?? TabStripPanel.MaxTabWidthProperty.GetDefaultValue(typeof(TabStripPanel));
        set
        {
            _maxTabWidth = value;
            InvalidateMeasure();
        }
    }

    /// <summary>Hands the widths set here to the strip's panel, which may be created after they were set.</summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        if (StripPanel is { } panel)
        {
            if (_minTabWidth is { } min)
            {
                panel.MinTabWidth = min;
            }

            if (_maxTabWidth is { } max)
            {
                panel.MaxTabWidth = max;
            }
        }

        return base.MeasureOverride(availableSize);
    }

    private Popup? _tabMenuPopup;
    private TabMenuView? _tabMenuView;

    /// <summary>Formats the menu's time column from (now, opened); the built-in format when null.</summary>
    public Func<DateTimeOffset, DateTimeOffset, string>? RelativeTimeFormatter { get; set; }

    /// <summary>Whether the All tabs menu is open.</summary>
    public bool IsTabMenuOpen => _tabMenuPopup?.IsOpen == true;

    /// <summary>Raised after the All tabs menu closed, however it was closed.</summary>
    public event EventHandler? TabMenuClosed;

    /// <summary>
    /// Opens the All tabs menu under the strip: the open tabs and the recently closed ones, with the
    /// search box focused. Does nothing while it is open or when there is no tab list.
    /// </summary>
    public void ShowTabMenu()
    {
        if (IsTabMenuOpen || ItemsSource is not { } items)
        {
            return;
        }

        _tabMenuView ??= new TabMenuView();
        if (_tabMenuPopup is null)
        {
            _tabMenuPopup = new Popup
            {
                Child = _tabMenuView,
                PlacementTarget = this,
                Placement = PlacementMode.BottomEdgeAlignedLeft,
                IsLightDismissEnabled = true,
            };
            _tabMenuPopup.Closed += OnTabMenuPopupClosed;
            _tabMenuView.CloseRequested = CloseTabMenu;
        }

        var state = new TabMenuState(items, RecentlyClosed, EffectiveMenuInfoProvider, () => DateTimeOffset.Now,
            RelativeTimeFormatter);
        _tabMenuView.Attach(this, state);
        _tabMenuPopup.IsOpen = true;
        _tabMenuView.FocusSearch();
    }

    /// <summary>Closes the All tabs menu when it is open.</summary>
    public void CloseTabMenu()
    {
        if (_tabMenuPopup is { IsOpen: true } popup)
        {
            popup.IsOpen = false;
        }
    }

    /// <summary>
    /// Whether a (pointer or context) event came from inside the All tabs menu, so the menu, not the
    /// control under it, handles it.
    /// </summary>
    public bool OwnsMenuEvent(object? source) =>
        IsTabMenuOpen && _tabMenuView is { } view && source is Visual visual &&
        (ReferenceEquals(visual, view) || view.IsVisualAncestorOf(visual));

    private void OnTabMenuPopupClosed(object? sender, EventArgs e)
    {
        _tabMenuView?.Detach();
        TabMenuClosed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>The title editor of the tab being renamed, or null when no tab title is being edited.</summary>
    public TabTitleEditor? EditingTitleEditor =>
        _strip?.GetVisualDescendants().OfType<TabTitleEditor>().FirstOrDefault(editor => editor.IsEditing);

    /// <summary>The template part showing <see cref="LeadingContent"/> before the tabs.</summary>
    private const string LeadingContentPartName = "PART_LeadingContent";

    /// <summary>The template part that opens the All tabs menu.</summary>
    private const string MenuButtonPartName = "PART_MenuButton";

    /// <summary>The template part that runs <see cref="AddCommand"/> (a new tab).</summary>
    private const string AddButtonPartName = "PART_AddButton";

    public static readonly StyledProperty<bool> ShowAddButtonProperty =
        AvaloniaProperty.Register<TabsControl, bool>(nameof(ShowAddButton));

    public static readonly StyledProperty<ICommand?> AddCommandProperty =
        AvaloniaProperty.Register<TabsControl, ICommand?>(nameof(AddCommand));

    public static readonly StyledProperty<bool> ShowTabMenuButtonProperty =
        AvaloniaProperty.Register<TabsControl, bool>(nameof(ShowTabMenuButton));

    public static readonly StyledProperty<object?> LeadingContentProperty =
        AvaloniaProperty.Register<TabsControl, object?>(nameof(LeadingContent));

    private Button? _menuButton;

    /// <summary>Whether the add button (after the tabs) is shown.</summary>
    public bool ShowAddButton
    {
        get => GetValue(ShowAddButtonProperty);
        set => SetValue(ShowAddButtonProperty, value);
    }

    /// <summary>What the add button runs.</summary>
    public ICommand? AddCommand
    {
        get => GetValue(AddCommandProperty);
        set => SetValue(AddCommandProperty, value);
    }

    /// <summary>Whether the button that opens the All tabs menu is shown.</summary>
    public bool ShowTabMenuButton
    {
        get => GetValue(ShowTabMenuButtonProperty);
        set => SetValue(ShowTabMenuButtonProperty, value);
    }

    /// <summary>Content shown before the tabs (and before the menu button).</summary>
    public object? LeadingContent
    {
        get => GetValue(LeadingContentProperty);
        set => SetValue(LeadingContentProperty, value);
    }

    /// <summary>Whether an event source is the All tabs menu button or inside it.</summary>
    public bool IsMenuButton(object? source) =>
        _menuButton is { } button && source is Visual visual &&
        (ReferenceEquals(visual, button) || button.IsVisualAncestorOf(visual));

    /// <summary>The menu button opens the All tabs menu, or closes it when it is open.</summary>
    private void ToggleTabMenu()
    {
        if (IsTabMenuOpen)
        {
            CloseTabMenu();
        }
        else
        {
            ShowTabMenu();
        }
    }

    private static Control BuildTemplate(TabsControl owner, INameScope scope)
    {
        var strip = new TabStripListBox
        {
            Name = StripPartName,
            ItemsPanel = new FuncTemplate<Panel?>(() => new TabStripPanel()),
        };
        // The panel scrolls the tabs itself, so the list's own scroll viewer never scrolls.
        ScrollViewer.SetHorizontalScrollBarVisibility(strip, ScrollBarVisibility.Disabled);
        ScrollViewer.SetVerticalScrollBarVisibility(strip, ScrollBarVisibility.Disabled);
        strip[!ItemsControl.ItemsSourceProperty] = owner[!ItemsSourceProperty];
        strip[!ItemsControl.ItemTemplateProperty] = owner[!HeaderTemplateProperty];
        strip[!!SelectingItemsControl.SelectedItemProperty] = owner[!!SelectedItemProperty];
        strip.RegisterInNameScope(scope);

        var ghostLayer = new Panel { Name = GhostLayerPartName, IsHitTestVisible = false, ClipToBounds = true };
        ghostLayer.RegisterInNameScope(scope);

        // The strip and the ghost layer share one cell, so the ghost keeps the strip's coordinates.
        var stripCell = new Panel();
        stripCell.Children.Add(strip);
        stripCell.Children.Add(ghostLayer);

        var leading = new global::Avalonia.Controls.Presenters.ContentPresenter { Name = LeadingContentPartName };
        leading[!global::Avalonia.Controls.Presenters.ContentPresenter.ContentProperty] = owner[!LeadingContentProperty];
        leading.RegisterInNameScope(scope);
        DockPanel.SetDock(leading, Dock.Left);

        var menuButton = new Button { Name = MenuButtonPartName, Content = "\u2304" };
        menuButton[!IsVisibleProperty] = owner[!ShowTabMenuButtonProperty];
        menuButton.Click += (_, _) => owner.ToggleTabMenu();
        menuButton.RegisterInNameScope(scope);
        DockPanel.SetDock(menuButton, Dock.Left);
        owner._menuButton = menuButton;

        var addButton = new Button { Name = AddButtonPartName, Content = "+" };
        addButton[!IsVisibleProperty] = owner[!ShowAddButtonProperty];
        addButton[!Button.CommandProperty] = owner[!AddCommandProperty];
        addButton.RegisterInNameScope(scope);
        DockPanel.SetDock(addButton, Dock.Right);

        var root = new DockPanel { LastChildFill = true };
        root.Children.Add(leading);
        root.Children.Add(menuButton);
        root.Children.Add(addButton);
        root.Children.Add(stripCell);
        return root;
    }

    /// <summary>The menu metadata used when no provider is set: the item's text as its title.</summary>
    private sealed class ItemTextMenuInfoProvider : ITabMenuInfoProvider
    {
        public TabMenuItemInfo GetInfo(object item) => new(item?.ToString() ?? string.Empty);

        public TabMenuPreview? GetPreview(object item) => null;
    }
}
