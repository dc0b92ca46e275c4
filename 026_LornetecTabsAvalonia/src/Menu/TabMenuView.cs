using System.Collections.Specialized;
using System.Globalization;
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Reactive;
using Avalonia.Rendering;
using Avalonia.Styling;
using Avalonia.Threading;

namespace Lornetec.Tabs.Avalonia.Menu;

/// <summary>
/// The All Tabs menu's content: a search box over the rows of the open and recently
/// closed tabs. Clicking a row switches to its tab or reopens the closed one. A preview
/// card shows the aimed open tab, and an optional footer action sits at the bottom.
/// The shared logic lives in <see cref="TabMenuState"/>.
/// </summary>
public sealed partial class TabMenuView : UserControl
{
    /// <summary>
    /// Chevrons pointing down (expanded) and right (collapsed).
    /// </summary>
    private const string ExpandedGlyph = "M 0 0 L 5 5 L 10 0";

    private const string CollapsedGlyph = "M 0 0 L 5 5 L 0 10";

    /// <summary>
    /// The share of the window's client height that the menu panel may take.
    /// </summary>
    private const double WindowHeightShare = 0.8;

    /// <summary>
    /// The menu panel's preferred maximum height.
    /// </summary>
    private const double ShortWindowMaxHeight = 480;

    private readonly Border _panel;

    private readonly Border _previewCard;
    private readonly Image _previewImage;
    private readonly TextBlock _previewTitle;
    private readonly TextBlock _previewKind;
    private readonly TextBlock _previewDetail;

    private readonly List<TabMenuRowControl> _rowControls = [];
    private readonly StackPanel _rows;
    private readonly TextBox _search;
    private readonly Button _footer;
    private readonly Border _footerSeparator;
    private readonly TextBlock _footerLabel;

    private IRecentlyClosedTabs? _closedStore;

    // What the view subscribes to while attached: the tab collection, the selection and
    // the window size.
    private INotifyCollectionChanged? _observed;
    private TabsControl? _owner;
    private IDisposable? _selection;
    private IDisposable? _windowSize;
    private TabMenuState? _state;
    private TabMenuStrings _strings = TabMenuStrings.Default;

    // Preview-card state: the row the card is levelled with, whether a row has been aimed
    // at since the menu was attached, and whether the search text is being set from code.
    private TabMenuRowControl? _previewAnchor;
    private bool _syncingQuery;
    private bool _previewArmed;

    public TabMenuView()
    {
        AvaloniaXamlLoader.Load(this);
        _panel = this.FindControl<Border>("PART_Panel")!;
        _previewCard = this.FindControl<Border>("PART_PreviewCard")!;
        _previewImage = this.FindControl<Image>("PART_PreviewImage")!;
        _previewTitle = this.FindControl<TextBlock>("PART_PreviewTitle")!;
        _previewKind = this.FindControl<TextBlock>("PART_PreviewKind")!;
        _previewDetail = this.FindControl<TextBlock>("PART_PreviewDetail")!;
        _rows = this.FindControl<StackPanel>("PART_Rows")!;
        _search = this.FindControl<TextBox>("PART_SearchBox")!;
        _footer = this.FindControl<Button>("PART_FooterAction")!;
        _footerSeparator = this.FindControl<Border>("PART_FooterSeparator")!;
        _footerLabel = this.FindControl<TextBlock>("PART_FooterLabel")!;

        // Capped here, not in the XAML, so the figure is one named place: the preferred
        // height the menu is designed around.
        if (_panel is not null)
        {
            _panel.MaxHeight = ShortWindowMaxHeight;
        }

        if (_search is not null)
        {
            _search.TextChanged += OnSearchTextChanged;
        }

        if (_footer is not null)
        {
            _footer.Click += OnFooterClick;
        }

        // Tunneling, so the keys handled here never reach the search box.
        AddHandler(KeyDownEvent, OnPreviewKeyDown, RoutingStrategies.Tunnel);
    }

    /// <summary>Raised to close the menu after an activation.</summary>
    internal Action? CloseRequested { get; set; }

    /// <summary>The state this view is presenting, or null while detached.</summary>
    internal TabMenuState? State => _state;

    internal bool IsAttached => _state is not null;

    /// <summary>The rendered open and recently-closed rows in display order.</summary>
    internal IReadOnlyList<TabMenuRowControl> RowControls => _rowControls;

    internal TextBox SearchBox => _search;
    internal Border ListPanel => _panel;
    internal Border PreviewCard => _previewCard;

    // Whether the preview card and its thumbnail are showing.
    internal bool IsPreviewVisible => _previewCard?.IsVisible == true;
    internal bool IsPreviewThumbnailVisible => _previewImage?.IsVisible == true;

    internal void Attach(TabsControl owner, TabMenuState state)
    {
        // Detaching first drops the handlers and subscriptions of any earlier attach, so they are
        // never doubled and the old state, collection and store no longer reach this view.
        Detach();
        _owner = owner;
        _state = state;
        _strings = owner.MenuStrings;
        state.RowsChanged += OnRowsChanged;

        if (owner.ItemsSource is INotifyCollectionChanged collection)
        {
            _observed = collection;
            _observed.CollectionChanged += OnStoreChanged;
        }

        _closedStore = owner.RecentlyClosed;
        // Both the open tab collection and the recently closed store send the same refresh, so the
        // rows are rebuilt when either one changes.
        _closedStore.Changed += OnStoreChanged;
        // A change of the owner's selected item rebuilds all the rows, so the current-row marker
        // follows the selection.
        _selection = owner.GetObservable(TabsControl.SelectedItemProperty)
                          .Subscribe(new AnonymousObserver<object?>(_ => Rebuild()));

        // The panel's height cap tracks the window's client height.
        _windowSize = TopLevel.GetTopLevel(owner)?.GetObservable(TopLevel.ClientSizeProperty)
                              .Subscribe(new AnonymousObserver<Size>(size => CapPanelHeight(size.Height)));

        // Setting Text raises TextChanged. The flag makes OnSearchTextChanged ignore it, so
        // syncing the box from the state never writes back into State.Query.
        _syncingQuery = true;
        if (_search is not null)
        {
            _search.Watermark = _strings.SearchWatermark;
            _search.Text = state.Query;
        }

        _syncingQuery = false;
        // A fresh attach shows no preview card until a row is aimed by hover or arrow key, even if
        // the state already has a highlighted index.
        _previewArmed = false;

        ApplyFooter(owner.MenuFooterCommand, owner.MenuFooterHeader, owner.MenuFooterAutomationName);
        Rebuild();
    }

    internal void Detach()
    {
        if (_state is not null)
        {
            _state.RowsChanged -= OnRowsChanged;
        }

        if (_observed is not null)
        {
            _observed.CollectionChanged -= OnStoreChanged;
        }

        if (_closedStore is not null)
        {
            _closedStore.Changed -= OnStoreChanged;
        }

        // Clearing the footer hides the action and its separator until the next attach sets a
        // command again.
        ApplyFooter(command: null, header: null, automationName: null);

        _selection?.Dispose();
        _selection = null;
        _windowSize?.Dispose();
        _windowSize = null;

        _state = null;
        _observed = null;
        _closedStore = null;
        _owner = null;
        _rowControls.Clear();
        // The rendered rows are dropped together with their controls, so a detached view has
        // nothing left to click.
        _rows?.Children.Clear();
        LoseAim();
    }

    internal void FocusSearch()
    {
        _search?.Focus();
        _search?.SelectAll();
    }

    /// <summary>
    /// Caps the panel's height at 80% of the window's client height, but never below
    /// the preferred height, or the whole window where that is shorter.
    /// </summary>
    private void CapPanelHeight(double windowHeight)
    {
        if (_panel is not null)
        {
            _panel.MaxHeight = MaxPanelHeight(windowHeight);
        }
    }

    private static double MaxPanelHeight(double windowHeight)
    {
        // A worked example: a 1000-high window gives max(800, min(480, 1000)) = 800, and a
        // 500-high window gives max(400, 480) = 480. A 300-high window gives max(240, 300) = 300,
        // so the panel never outgrows a window shorter than the preferred height.
        return Math.Max(windowHeight * WindowHeightShare, Math.Min(ShortWindowMaxHeight, windowHeight));
    }

    private void OnStoreChanged(object? sender, EventArgs e)
    {
        _state?.Refresh();
    }

    private void OnRowsChanged(object? sender, EventArgs e)
    {
        Rebuild();
    }

    /// <summary>
    /// Shows the footer action and its separator while there is a command. A null
    /// <paramref name="command"/> hides them again.
    /// </summary>
    private void ApplyFooter(ICommand? command, string? header, string? automationName)
    {
        if (_footerLabel is not null)
        {
            _footerLabel.Text = header;
        }

        if (_footer is not null)
        {
            _footer.IsVisible = command is not null;

            // The name assistive technologies read for the footer action.
            AutomationProperties.SetName(_footer, automationName);
        }

        if (_footerSeparator is not null)
        {
            _footerSeparator.IsVisible = command is not null;
        }
    }

    /// <summary>
    /// The footer action: the menu closes, then the owner's footer command runs without a
    /// parameter if it can execute.
    /// </summary>
    private void OnFooterClick(object? sender, RoutedEventArgs e)
    {
        e.Handled = true;
        // This is read before CloseRequested runs, so the command still runs even if closing the
        // menu detaches this view and clears _owner.
        var command = _owner?.MenuFooterCommand;
        CloseRequested?.Invoke();
        if (command is not null && command.CanExecute(null))
        {
            command.Execute(null);
        }
    }

    private void OnSearchTextChanged(object? sender, TextChangedEventArgs e)
    {
        if (_syncingQuery || _state is null)
        {
            return;
        }

        // A null text becomes an empty query.
        _state.Query = _search?.Text ?? string.Empty;
    }

    /// <summary>
    /// Losing the pointer loses the aim and hides the preview card.
    /// </summary>
    protected override void OnPointerExited(PointerEventArgs e)
    {
        base.OnPointerExited(e);
        LoseAim();
    }

    /// <summary>
    /// Arrows move the highlight, Enter activates it, Escape closes the menu and Delete
    /// closes the highlighted open tab.
    /// </summary>
    private void OnPreviewKeyDown(object? sender, KeyEventArgs e)
    {
        if (_state is null)
        {
            return;
        }

        switch (e.Key)
        {
            case Key.Down:
                _previewArmed = true;
                // The highlight only moves in the state. The rows are repainted here, and this is
                // the only place where the highlighted row is scrolled into view.
                _state.MoveHighlight(1);
                ApplyHighlight(true);
                e.Handled = true;
                break;
            case Key.Up:
                _previewArmed = true;
                _state.MoveHighlight(-1);
                ApplyHighlight(true);
                e.Handled = true;
                break;
            case Key.Enter:
                var activated = _state.Highlighted;
                if (activated is not null)
                {
                    Activate(activated);
                }

                // Enter is handled even with no highlighted row, so it never reaches the search
                // box.
                e.Handled = true;
                break;
            case Key.Escape:
                CloseRequested?.Invoke();
                e.Handled = true;
                break;
            case Key.Delete:
                // While the search box is focused and has text, Delete edits the query.
                if (!SearchBoxWantsDelete() && _previewArmed)
                {
                    var row = _state.Highlighted;
                    // Only open rows can be closed this way. Delete on a recently closed row does
                    // nothing here.
                    if (row is { Section: TabMenuSection.Open })
                    {
                        _owner?.CloseItemFromMenu(row.Item);
                        e.Handled = true;
                    }
                }

                break;
        }
    }

    private bool SearchBoxWantsDelete()
    {
        var box = _search;
        return box is not null && box.IsFocused && !string.IsNullOrEmpty(box.Text);
    }

    private void Rebuild()
    {
        if (_rows is null || _state is null)
        {
            return;
        }

        _rowControls.Clear();
        _rows.Children.Clear();
        // A query of only whitespace counts as no filter, so the headers show the section totals
        // rather than the match counts.
        var filtering = !string.IsNullOrWhiteSpace(_state.Query);
        IReadOnlyList<TabMenuRow> all = _state.Rows;
        var index = 0;

        // Open tabs come first, then Recently closed, each under a header that
        // collapses its section.
        _rows.Children.Add(BuildHeader(_strings.OpenTabsHeader, "Open tabs", filtering ? _state.OpenCount : _state.OpenTotal, _state.OpenExpanded, ToggleOpenSection));
        if (_state.OpenExpanded)
        {
            if (_state.OpenCount == 0)
            {
                _rows.Children.Add(
                    BuildEmptyState(filtering ? _strings.NoOpenTabsMatch : _strings.NoOpenTabs));
            }

            // The index carries on across both loops, so the second loop picks up where the open
            // rows ended, and each control keeps its position in State.Rows as its RowIndex.
            while (index < all.Count && all[index].Section == TabMenuSection.Open)
            {
                AddRow(index++);
            }
        }

        _rows.Children.Add(BuildHeader(_strings.RecentlyClosedHeader, "Recently closed", filtering ? _state.ClosedCount : _state.ClosedTotal, _state.ClosedExpanded, ToggleClosedSection));

        if (_state.ClosedExpanded)
        {
            if (_state.ClosedCount == 0)
            {
                _rows.Children.Add(
                    BuildEmptyState(filtering ? _strings.NoRecentlyClosedTabsMatch : _strings.NoRecentlyClosedTabs));
            }

            while (index < all.Count)
            {
                AddRow(index++);
            }
        }

        ApplyHighlight(scrollIntoView: false);
    }

    private void ToggleOpenSection()
    {
        if (_state is not null)
        {
            _state.OpenExpanded = !_state.OpenExpanded;
        }
    }

    private void ToggleClosedSection()
    {
        if (_state is not null)
        {
            _state.ClosedExpanded = !_state.ClosedExpanded;
        }
    }

    private void AddRow(int rowIndex)
    {
        if (_rows is null || _state is null)
        {
            return;
        }

        TabMenuRow state = _state.Rows[rowIndex];
        // Only an open row can be marked current. A closed entry whose item equals the selected
        // one is not marked.
        var current = state.Section == TabMenuSection.Open
                      && Equals(state.Item, _owner?.SelectedItem);
        var control = new TabMenuRowControl(state, rowIndex, current);

        control.PointerEntered += OnRowPointerEntered;
        control.PointerPressed += OnRowPointerPressed;
        control.ActionInvoked += OnRowActionInvoked;
        control.Invoked += OnRowInvoked;
        control.SelectRequested += OnRowSelectRequested;
        _rowControls.Add(control);
        _rows.Children.Add(control);
    }

    /// <summary>
    /// Hovering a row aims it.
    /// </summary>
    private void OnRowPointerEntered(object? sender, PointerEventArgs e)
    {
        if (sender is TabMenuRowControl control)
        {
            Aim(control);
        }
    }

    private void OnRowInvoked(TabMenuRowControl control)
    {
        Activate(control.Row);
    }

    private void OnRowSelectRequested(TabMenuRowControl control)
    {
        Aim(control);
    }

    private void Aim(TabMenuRowControl control)
    {
        if (_state is null)
        {
            return;
        }

        _previewArmed = true;
        _state.HighlightedIndex = control.RowIndex;
        ApplyHighlight(scrollIntoView: false);
    }

    /// <summary>
    /// A left press anywhere on a row activates it. The press is marked handled and the
    /// pointer capture released before the row is activated.
    /// </summary>
    private void OnRowPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not TabMenuRowControl control)
        {
            return;
        }

        // Only a left press activates.
        if (!e.GetCurrentPoint(control).Properties.IsLeftButtonPressed)
        {
            return;
        }

        // Handled, so the press does not bubble to any parent control.
        e.Handled = true;

        // Release the pointer capture.
        e.Pointer.Capture(null);
        Activate(control.Row);
    }

    private void OnRowActionInvoked(TabMenuRowControl control)
    {
        // A recently closed row's action takes the same path as activating it, which restores the
        // tab and then closes the menu.
        if (control.Row.Section == TabMenuSection.RecentlyClosed)
        {
            // A recently closed row's action reopens the tab; an open row's closes it.
            Activate(control.Row);
            return;
        }

        // Closing an open tab leaves the menu open.
        _owner?.CloseItemFromMenu(control.Row.Item);
    }

    private void Activate(TabMenuRow row)
    {
        if (_owner is null)
        {
            return;
        }

        if (row.Section == TabMenuSection.Open)
        {
            _owner.SelectedItem = row.Item;
        }
        else
        {
            ClosedTabEntry? entry = row.Entry;
            if (entry is not null)
            {
                _owner.RestoreClosedTab(entry);
            }
        }

        // The menu closes after any activation, even when a closed row has no entry to restore.
        CloseRequested?.Invoke();
    }

    private void ApplyHighlight(bool scrollIntoView)
    {
        if (_state is null)
        {
            return;
        }

        TabMenuRowControl? highlighted = null;
        foreach (TabMenuRowControl control in _rowControls)
        {
            // If the highlighted row is not rendered, for example because its section is
            // collapsed, no control matches and the preview card is hidden.
            var on = control.RowIndex == _state.HighlightedIndex;
            control.SetHighlighted(on);
            if (on)
            {
                highlighted = control;
            }
        }

        if (scrollIntoView && highlighted is not null)
        {
            highlighted.BringIntoView();
        }

        UpdatePreview(highlighted);
    }

    private void UpdatePreview(TabMenuRowControl? highlighted)
    {
        if (_previewCard is null)
        {
            return;
        }

        TabMenuPreview? preview;

        // Only an aimed open tab that has a preview shows the card.
        if (!_previewArmed
            || highlighted is null
            || highlighted.Row.Section != TabMenuSection.Open
            || (preview = _owner?.EffectiveMenuInfoProvider.GetPreview(highlighted.Row.Item)) is null)
        {
            HidePreview();
            return;
        }

        if (_previewImage is not null)
        {
            _previewImage.Source = preview.Thumbnail;
            _previewImage.IsVisible = preview.Thumbnail is not null;
        }

        if (_previewTitle is not null)
        {
            _previewTitle.Text = highlighted.Row.Info.Title;
        }

        if (_previewKind is not null)
        {
            _previewKind.Text = highlighted.Row.Info.Kind ?? string.Empty;
            _previewKind.IsVisible = !string.IsNullOrEmpty(highlighted.Row.Info.Kind);
        }

        if (_previewDetail is not null)
        {
            _previewDetail.Text = preview.Detail ?? string.Empty;
            _previewDetail.IsVisible = !string.IsNullOrEmpty(preview.Detail);
        }

        // Levels the card with the aimed row now, and once more after the next layout
        // pass, when the rows and the card have their final sizes.
        _previewAnchor = highlighted;
        AlignPreview();

        // Removing the handler before adding it keeps exactly one pending handler when the aim
        // moves several times before a layout pass. The handler removes itself after one run.
        LayoutUpdated -= OnLayoutUpdatedAfterPreview;
        LayoutUpdated += OnLayoutUpdatedAfterPreview;

        _previewCard.IsVisible = true;
    }

    private void OnLayoutUpdatedAfterPreview(object? sender, EventArgs e)
    {
        LayoutUpdated -= OnLayoutUpdatedAfterPreview;
        AlignPreview();
    }

    /// <summary>
    /// Levels the card with the anchored row, clamped so that it stays within the
    /// panel's height.
    /// </summary>
    private void AlignPreview()
    {
        if (_previewCard is null || _previewAnchor is null)
        {
            return;
        }

        TabMenuRowControl anchor = _previewAnchor;
        // A row that cannot be mapped to this view, for example one not yet in the visual tree, is
        // treated as being at the top.
        var rowY = anchor.TranslatePoint(new Point(), this)?.Y ?? 0;
        // Before the panel exists, this view's own height bounds the card.
        var viewport = _panel?.Bounds.Height ?? Bounds.Height;
        var maxY = viewport - _previewCard.Bounds.Height;
        // A worked example: a 480-high panel, a 300-high card and a row at y 400 give min(400,
        // 180) = 180. If the card is taller than the panel, maxY goes negative and the outer Max
        // pins the card to the top.
        _previewCard.Margin = new Thickness(12, Math.Max(0, Math.Min(rowY, maxY)), 0, 0);
    }

    private void LoseAim()
    {
        _previewArmed = false;
        HidePreview();
    }

    private void HidePreview()
    {
        LayoutUpdated -= OnLayoutUpdatedAfterPreview;
        _previewAnchor = null;

        if (_previewCard is not null)
        {
            _previewCard.IsVisible = false;
        }

        if (_previewImage is not null)
        {
            // The thumbnail is released while the card is hidden, not just covered.
            _previewImage.Source = null;
        }
    }

    /// <summary>
    /// A section header with its title, count and chevron; pressing it toggles the
    /// section.
    /// </summary>
    private static Control BuildHeader(string title, string automationName, int count, bool expanded, Action toggle)
    {
        var label = new TextBlock { Text = title, VerticalAlignment = VerticalAlignment.Center };
        label.Classes.Add("sectionheader");

        var countLabel = new TextBlock
        {
            Text = count.ToString(CultureInfo.CurrentCulture),
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        countLabel.Classes.Add("subtitle");

        // Drawn as a path rather than a font glyph, stroked with the menu's muted brush
        // and glyph stroke thickness.
        var chevron = new Path
        {
            Data = StreamGeometry.Parse(expanded ? ExpandedGlyph : CollapsedGlyph),
            StrokeLineCap = PenLineCap.Round,
            StrokeJoin = PenLineJoin.Round,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        chevron.Bind(Shape.StrokeProperty, chevron.GetResourceObservable("TabMenuMutedForegroundBrush"));
        chevron.Bind(Shape.StrokeThicknessProperty, chevron.GetResourceObservable("TabMenuGlyphStrokeThickness"));

        var chevronHost = new Panel { Width = 26, Margin = new Thickness(0, 0, 12, 0) };
        chevronHost.Children.Add(chevron);

        var labelRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(14, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Children = { label, countLabel }
        };

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        Grid.SetColumn(labelRow, 0);
        Grid.SetColumn(chevronHost, 1);
        grid.Children.Add(labelRow);
        grid.Children.Add(chevronHost);

        var header = new Border
        {
            Height = 34,
            Background = Brushes.Transparent,
            Child = grid
        };
        AutomationProperties.SetName(header, automationName);
        header.PointerPressed += (_, e) =>
        {
            // The press is handled here so it does not bubble further once the section has
            // toggled.
            e.Handled = true;
            toggle();
        };

        return header;
    }

    private static Control BuildEmptyState(string text)
    {
        var message = new TextBlock
        {
            Text = text,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(14, 6, 14, 10)
        };
        message.Classes.Add("subtitle");

        return message;
    }
}
