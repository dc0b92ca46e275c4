using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Lornetec.Tabs.Avalonia.Reorder;
using Lornetec.Tabs.Avalonia.Platform;
using Lornetec.Tabs.Avalonia;

namespace Lornetec.Tabs.Avalonia.Controls;

// The tab strip's content control. It lays its children out by hand at animated positions, which is
// what makes FLIP ("First, Last, Invert, Play") work here.
//
// FLIP needs three facts about the same geometry at once: where every slot is now (First), where it
// is going (Last), and a channel to animate between them (Play). Owning the layout gives all three;
// the easing itself advances one tick per requested frame.
//
// The geometry also lives outside this class. TabStripLayout computes slot positions from
// plain data; TabDropCalculator decides drop positions from plain data; SlotAnimator eases those
// positions.

// Horizontal tab-strip layout owning per-item X positions with an easing overlay plus FLIP-correct
// drag ghosts. Children are positioned directly via Measure/Arrange.

public sealed class TabStripPanel : Panel, ITabSlotGeometry
{
    // Isolates dragging tabs from surrounding chrome.
    private const int DraggedZIndex = 1000;

    internal static readonly StyledProperty<double> MinTabWidthProperty =
        AvaloniaProperty.Register<TabStripPanel, double>(nameof(MinTabWidth), 56);

    internal static readonly StyledProperty<double> MaxTabWidthProperty =
        AvaloniaProperty.Register<TabStripPanel, double>(nameof(MaxTabWidth), 240);

    internal static readonly StyledProperty<double> CloseButtonMinTabWidthProperty =
        AvaloniaProperty.Register<TabStripPanel, double>(nameof(CloseButtonMinTabWidth), 150);

    internal static readonly StyledProperty<double> OverflowChromeSlackProperty =
        AvaloniaProperty.Register<TabStripPanel, double>(nameof(OverflowChromeSlack));

    static TabStripPanel()
    {
        AffectsMeasure<TabStripPanel>(MinTabWidthProperty, MaxTabWidthProperty,
            CloseButtonMinTabWidthProperty, OverflowChromeSlackProperty);
    }

    private double _viewport;
    private readonly SlotAnimator _animator = new(180);
    private readonly List<object> _tracked = [];
    private readonly List<Control> _watched = [];
    private global::Lornetec.Tabs.Avalonia.Reorder.TabSlot[] _slots = [];
    private double[] _centers = [];
    private int[] _visualOrder = [];
    private bool _isOverflowing;
    private bool _canScrollLeft;
    private bool _canScrollRight;
    private double _measuredWidth = double.PositiveInfinity;
    private TabCloseRun _closeRun;
    private bool _releaseScroll;
    // Gap is a transient layout injection during drag hover; reordered children stay unchanged.
    private double _gapWidth;
    private double _draggedOffsetX;
    // Target visual index for reorder drag (tab travel). -1 = no drag reorder (gap mode only).
    private int _draggedIndex = -1;
    private int _reorderTargetIndex = -1;
    // Keyed so the lift survives the container being rebuilt.
    private object? _elevatedItem;
    private EasedDouble _extent = new(0);
    private EasedDouble _scroll = new(0);
    private int _pendingScrollIndex = -1;

    // The gap is the drop slot drawn for hover feedback. _gapIndex is a position, not a count of
    // consumed widths, so there is no merge path — ending a drag just clears it.
    private int _gapIndex = -1;
    private TabSlot _arrivalSlot;
    private int _arrivalIndex = -1;
    private IDragAnimationClock _clock = new RenderFrameClock();
    private bool _clockAssigned;
    private bool _frameRequested;
    private int _frameGeneration;
    private TimeSpan _lastFrameTime;
    private bool _hasFrameTime;
    private TabsControl? _owner;

    public TabStripPanel() => ClipToBounds = true;

    internal double MinTabWidth
    {
        get => GetValue(MinTabWidthProperty);
        set => SetValue(MinTabWidthProperty, value);
    }

    internal double MaxTabWidth
    {
        get => GetValue(MaxTabWidthProperty);
        set => SetValue(MaxTabWidthProperty, value);
    }


    // -- Scroll surface ------------------------------------------------------------------

    internal double CloseButtonMinTabWidth
    {
        get => GetValue(CloseButtonMinTabWidthProperty);
        set => SetValue(CloseButtonMinTabWidthProperty, value);
    }

    internal double OverflowChromeSlack
    {
        get => GetValue(OverflowChromeSlackProperty);
        set => SetValue(OverflowChromeSlackProperty, value);
    }

    // The reads a scrolling strip's hit test needs.
    internal double ScrollOffset => _scroll.Current;              // how far the strip has scrolled
    internal double ContentExtent => _extent.Target;              // how wide the tabs want to be
    internal double ViewportWidth => _viewport;                   // how wide the clip is
    internal double MaxScrollOffset => Math.Max(0, EffectiveExtent - _viewport);
    internal bool IsCloseRunActive => _closeRun.IsActive;
    private double LayoutWidth => _closeRun.IsActive ? _closeRun.AvailableWidth : _measuredWidth;

    // E-6: while the run holds, the strip does not contract — its overflow state, its scroll
    // bounds, and its neighbour edges all stay where they were when the tab left.
    private double EffectiveExtent => _closeRun.IsActive
        ? Math.Max(_extent.Target, _closeRun.HeldExtent)
        : _extent.Target;

    internal bool IsOverflowing => _isOverflowing;
    internal bool CanScrollLeft => _canScrollLeft;
    internal bool CanScrollRight => _canScrollRight;

    // One tab's width, for an auto-scroll that has only a slot count to go on.
    internal double SlotStep => Children.Count > 0 && _slots.Length > 0 && _slots[0].Width > 0
        ? _slots[0].Width
        : MinTabWidth;

    internal event EventHandler? ScrollMetricsChanged;

    internal double ContentToViewport(double x) => x - _scroll.Current;
    internal double ViewportToContent(double x) => x + _scroll.Current;

    // User-driven scroll. Clamps so a swipe cannot drag the strip past either end.
    internal bool ScrollBy(double dx, bool animate = true)
        => ScrollToOffset(_scroll.Target + dx, animate);

    internal bool ScrollToOffset(double offset, bool animate = true)
    {
        double target = Math.Clamp(offset, 0, MaxScrollOffset);
        if (EasedDouble.NearlyEquals(target, _scroll.Target))
            return false; // already there

        if (animate)
            _scroll.AnimateTo(target, 180);
        else
            _scroll.SnapTo(target);

        // Arrange repositions every tab by the eased offset — no class changes, no measure needed.
        InvalidateArrange();
        RequestFrame();
        return true;
    }

    // Bring one tab's slot fully into view, with a little lead-in past it. Minimal movement: a slot
    // already fully in view leaves the view where it is.
    internal bool ScrollIntoView(int index)
    {
        if (index < 0 || index >= Children.Count || index >= _slots.Length) return false;
        TabSlot s = _slots[index];
        const double pad = 8;
        double target = _scroll.Target;
        double l = s.X - pad;
        double r = s.Right + pad;
        if (l < target) target = l;
        else if (r > target + _viewport) target = r - _viewport;
        return ScrollToOffset(target);
    }

    // A tab the host wants visible, whose container may not be built yet. The request is kept and
    // carried out by the next arrange, once the slot exists.
    internal void RequestScrollIntoView(int index)
    {
        if (_closeRun.IsActive) return; // no scrolling while the strip is holding still (E-6)
        _pendingScrollIndex = index;
        InvalidateArrange();
    }

    // ---- E-6: close-button animation -----------------------------------------------------
    //
    // While a tab closes, the strip holds its width and extent, so the neighbours do not contract
    // under the pointer until the run ends.

    internal void BeginCloseRun(int removedIndex)
    {
        int previous = Children.Count;
        // Arrange may never have run, so _slots can legitimately be short, or empty.
        if (double.IsNaN(_measuredWidth) || double.IsInfinity(_measuredWidth)) return;
        if (removedIndex < 0 || removedIndex >= previous || _slots.Length < previous) return;
        // A tracked set the children no longer match means Sync has not seen them yet — the removal
        // would be occurrence-matched, a lie stronger than making no claim.
        if (_tracked.Count != previous) return;

        // The run records the old last slot's right edge, the width of the tab that is leaving,
        // and the width and extent measured before the removal. From these it keeps the strip at
        // its old width while the tab closes.
        _closeRun.Begin(removedIndex, previous, _slots[previous - 1].Right, _slots[removedIndex].Width,
            _measuredWidth, _extent.Target);
        _pendingScrollIndex = -1; // a deferred scroll-into-view must not run mid-run
    }

    internal void EndCloseRun()
    {
        if (!_closeRun.IsActive) return;
        ReleaseCloseRun();
        InvalidateMeasure(); // the contraction the run was holding back
    }

    private void ReleaseCloseRun()
    {
        if (!_closeRun.IsActive) return;
        _closeRun.End();
        _releaseScroll = true;
    }

    internal IDragAnimationClock Clock
    {
        get => _clock;
        set { _clock = value; _clockAssigned = true; }
    }

    // The test seam: true once every eased channel has reached its target. A headless test drives
    // ticks until this reads true rather than sleeping and hoping.
    internal bool IsSettled => _animator.IsSettled && _extent.IsSettled && _scroll.IsSettled;

    // AnimateTo retargets from the current displayed value, so rapid pointer travel is continuous.
    protected override Size MeasureOverride(Size availableSize)
    {
        double previousMeasured = _measuredWidth;
        _measuredWidth = availableSize.Width;
        // A vertical re-measure with the same width is not a geometry change — releasing the run for
        // one would let the holding width be overwritten by a strip still at its full size.
        if (_closeRun.IsActive && !EasedDouble.NearlyEquals(previousMeasured, _measuredWidth))
            ReleaseCloseRun();
        Sync();
        UpdateNeighborClasses();

        // An unconstrained measure falls back to the content extent.
        _viewport = double.IsNaN(_measuredWidth) || double.IsInfinity(_measuredWidth) ? _extent.Target : _measuredWidth;

        double height = 0;
        // While a run holds, no tab is marked narrow. A neighbour squeezed for a moment does not
        // lose its close button under the pointer.
        double narrowThreshold = _closeRun.IsActive ? 0 : CloseButtonMinTabWidth;

        for (int i = 0; i < Children.Count; i++)
        {
            Control child = Children[i];
            // Children are measured at their eased width, not their resting width, so the content
            // grows and shrinks with the animation on each tick.
            double width = _animator.Current(i).Width;
            ((IPseudoClasses)child.Classes).Set(":narrow", width < narrowThreshold);
            child.Measure(new Size(width, availableSize.Height));
            height = Math.Max(height, child.DesiredSize.Height);
        }

        // The desired width follows the eased extent, capped at the available width. An
        // unconstrained measure reports the whole extent.
        double measuredWidth = double.IsInfinity(availableSize.Width) || double.IsNaN(availableSize.Width)
            ? _extent.Current
            : Math.Min(_extent.Current, availableSize.Width);

        if (!IsSettled) RequestFrame();
        return new Size(measuredWidth, height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        Sync();
        // The clamp runs before a pending scroll-into-view, so that ScrollIntoView starts from a
        // target inside the current bounds.
        ClampScroll();

        // A scroll-into-view requested before (or while) the container was unbuilt is carried out
        // here, where the slot exists and — after the clamp — _scroll.Target is a real position. It
        // is dropped once it runs, whether or not it moved anything.
        if (_pendingScrollIndex >= 0 && _pendingScrollIndex < Children.Count && _pendingScrollIndex < _slots.Length)
        {
            ScrollIntoView(_pendingScrollIndex);
            _pendingScrollIndex = -1;
        }

        // The lift is dropped only once the slots have finished easing into place — for the dragged
        // tab, that is the moment it finishes its travel.
        if (_elevatedItem is not null && IsSettled)
            _elevatedItem = null;

        // Arrange into content space, then translate by the eased scroll offset. This is what makes a
        // scroll animate with no measure and no re-read of ItemsSource: Sync already holds every
        // child's full-length width and X, and only the arrange origin moves per tick.
        double offset = _scroll.Current;

        double scale;
        if (VisualRoot is ILayoutRoot { LayoutScaling: > 0 } layoutRoot)
            scale = layoutRoot.LayoutScaling;
        else
            scale = 1.0;

        for (int i = 0; i < Children.Count; i++)
        {
            Control child = Children[i];
            var slot = _animator.Current(i);
            // Both edges are rounded to device pixels and the width is taken from them.
            // Neighbouring tabs then share an edge exactly, with no hairline gap or overlap at
            // fractional scaling.
            double left = LayoutHelper.RoundLayoutValue(slot.X - offset, scale);
            double right = LayoutHelper.RoundLayoutValue(slot.X + slot.Width - offset, scale);
            child.Arrange(new Rect(left, 0, Math.Max(0, right - left), finalSize.Height));

            // Drag placeholder must stay in the reorder flow; lift only the item being moved.
            int z = (i == _draggedIndex || IsElevated(child)) ? DraggedZIndex : 0;
            if (child.ZIndex != z) child.ZIndex = z;
        }

        if (!IsSettled) RequestFrame();
        PublishScrollMetrics();
        return finalSize;
    }

    // Keeps the trailing edge visible when the strip narrows (window resize, close-run release).
    // After a release, or while a run holds, the offset eases back; otherwise it snaps.
    private void ClampScroll()
    {
        double max = MaxScrollOffset;
        double target = Math.Clamp(_scroll.Target, 0, max);
        if (!EasedDouble.NearlyEquals(target, _scroll.Target))
        {
            if (_releaseScroll)
            {
                _scroll.AnimateTo(target, 180);
                RequestFrame();
            }
            else if (_closeRun.IsActive)
            {
                // To the held limit — the bounds the strip had when the contraction began. A body
                // that had already scrolled past them is pulled in over the run's own timeline, and
                // no further (E-6).
                _scroll.AnimateTo(target, 180);
                RequestFrame();
            }
            else
            {
                _scroll.SnapTo(target);
            }
        }
        // A release affects only the first clamp after it. Later narrowing while no run holds
        // snaps again.
        _releaseScroll = false;
    }

    private void PublishScrollMetrics()
    {
        double extent = EffectiveExtent;
        // Once overflowing, the strip stays so until the tabs fit with OverflowChromeSlack to spare,
        // so the chevrons' own width cannot flip it back and forth; the epsilon absorbs float noise.
        bool overflowing = _isOverflowing
            ? extent > _viewport + OverflowChromeSlack + EPS
            : extent > _viewport + EPS;
        double offset = _scroll.Target;
        double max = MaxScrollOffset;
        // The chevrons are judged against the scroll target, not the eased value, so they switch
        // state as soon as a scroll is asked for.
        bool canLeft = overflowing && offset > EPS;
        bool canRight = overflowing && offset < max - EPS;
        // The event fires only when one of the three flags changes, not on every arrange.
        if (overflowing == _isOverflowing && canLeft == _canScrollLeft && canRight == _canScrollRight)
            return;
        _isOverflowing = overflowing;
        _canScrollLeft = canLeft;
        _canScrollRight = canRight;
        ScrollMetricsChanged?.Invoke(this, EventArgs.Empty);
    }

    // Tiny tolerance for float noise around "an edge is reached".
    private const double EPS = 0.5;
    // Frame delta used when the clock reports none, or one implausibly long.
    private const double AssumedFrameMs = 16;
    private const double MaxFrameMs = 64;

    // Reconciles the cached slot list to the children, then lays out the slots and the gap in one
    // pass so Arrange's hit areas match what the user sees.
    private void Sync()
    {
        var children = Children;
        int count = children.Count;
        var (viaReset, arrived) = Reconcile(children);

        // The array is grown with a floor of 4 and is never shrunk. Code that reads it must bound
        // itself by Children.Count as well as by _slots.Length.
        if (_slots.Length < count) _slots = new TabSlot[Math.Max(count, 4)];
        TabStripLayout.Compute(_slots, count, LayoutWidth, MinTabWidth, MaxTabWidth, _gapIndex, _gapWidth);

        // A reset, or a dropped tab landing where the gap was, sets the extent at once. Any other
        // change eases it, so the strip's width slides along with its tabs.
        if (viaReset || arrived) _extent.SnapTo(RestingExtent());
        else _extent.AnimateTo(RestingExtent(), 180);

        if (count == 0) return;

        // A reset has no visual memory. Otherwise an item occurrence keeps its displayed rectangle;
        // only removals already compacted into the snapshot ease away.
        if (viaReset)
        {
            for (int i = 0; i < count; i++) _animator.SnapTo(i, _slots[i]);
            return;
        }

        for (int i = 0; i < count; i++)
        {
            if (i == _draggedIndex)
                _animator.SnapTo(i, new TabSlot(_slots[i].X + _draggedOffsetX, _slots[i].Width));
            else
                _animator.AnimateTo(i, _slots[VisualIndex(i, count)]);
        }
    }

    // E-3 input, E-8 style: neighbour classes are derived from what the children already say about
    // themselves, in the visual order the user reads — which diverges from data order while a
    // MouseUp-mode drag is in flight.

    private void WatchChildren()
    {
        for (int i = 0; i < _watched.Count; i++)
            _watched[i].PropertyChanged -= OnChildStateChanged;
        _watched.Clear();
        var children = Children;
        for (int i = 0; i < children.Count; i++)
        {
            children[i].PropertyChanged += OnChildStateChanged;
            _watched.Add(children[i]);
        }
    }

    private void OnChildStateChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == ListBoxItem.IsSelectedProperty || e.Property == InputElement.IsPointerOverProperty)
            UpdateNeighborClasses();
    }

    private void UpdateNeighborClasses()
    {
        var children = Children;
        int count = children.Count;
        if (count == 0) return;

        if (_visualOrder.Length < count) _visualOrder = new int[Math.Max(count, 4)];
        // The identity fill first gives every entry a value. The permutation pass then overwrites
        // each visual position with the data index that shows there.
        for (int i = 0; i < count; i++) _visualOrder[i] = i;
        for (int i = 0; i < count; i++) _visualOrder[VisualIndex(i, count)] = i;

        for (int visual = 0; visual < count; visual++)
        {
            Control current = children[_visualOrder[visual]];
            Control? next = visual + 1 < count ? children[_visualOrder[visual + 1]] : null;
            ((IPseudoClasses)current.Classes).Set(
                ":before-selected",
                next is ListBoxItem { IsSelected: true });
            ((IPseudoClasses)current.Classes).Set(
                ":before-pointerover",
                next is not null && next.IsPointerOver);
        }
    }

    private int VisualIndex(int index, int count)
    {
        if (_draggedIndex < 0 || _reorderTargetIndex < 0 || _draggedIndex == _reorderTargetIndex)
            return index;
        // VisualIndex maps a data index to the place it shows during a reorder drag. Example:
        // dragging index 1 to target 3 shows 1 at 3, shifts 2 and 3 down to 1 and 2, and leaves 0
        // and 4 where they are.
        if (index == _draggedIndex) return Math.Min(_reorderTargetIndex, count - 1);
        if (_draggedIndex < _reorderTargetIndex && index > _draggedIndex && index <= _reorderTargetIndex) return index - 1;
        if (_reorderTargetIndex < _draggedIndex && index >= _reorderTargetIndex && index < _draggedIndex) return Math.Min(index + 1, count - 1);
        return index;
    }

    // Maps the new children onto the tracked set. Known keys keep their animated slot even while
    // they move; unknown keys are seeded fresh. A same-occurrence vacate (splice Remove) keeps
    // following slots eased into rank positions.
    private (bool Reset, bool Arrived) Reconcile(global::Avalonia.Controls.Controls children)
    {
        if (Matches(children))
            return (false, false);

        int newCount = children.Count;
        var map = new int[newCount];
        var taken = new bool[_tracked.Count];
        int matched = 0;
        for (var i = 0; i < newCount; i++)
        {
            // Keys pair off one occurrence at a time through the taken flags. Two tabs with the
            // same DataContext each take a separate tracked entry, in order.
            int at = IndexOfTracked(Key(children[i]), taken);
            map[i] = at;
            if (at >= 0)
            {
                taken[at] = true;
                matched++;
            }
        }

        // Equal length with unknown keys: a true same-slot rename keeps occurrence identity.
        if (newCount == _tracked.Count && matched > 0)
        {
            for (int i = 0; i < newCount; i++)
            {
                // A still-unmatched child takes its own index only if that tracked entry is free.
                // A child that was renamed in place therefore keeps its slot instead of being
                // seeded as new.
                if (map[i] >= 0 || taken[i])
                    continue;
                map[i] = i;
                taken[i] = true;
            }
        }

        if (_closeRun.IsActive)
        {
            // The held width stays valid only for removals that keep the survivors in order. Any
            // insert, reorder or emptying ends the run.
            if (newCount == 0 || !IsPureRemoval(map)) ReleaseCloseRun();
        }
        _animator.Remap(map);
        bool arrived = false;
        for (int i = 0; i < newCount; i++)
        {
            if (map[i] >= 0) continue;
            // The arrival seed is used at most once. Clearing it afterwards keeps a later
            // unrelated insertion from landing at the old gap.
            arrived |= i == _arrivalIndex;
            _animator.SnapTo(i, SeedFor(i));
        }
        _arrivalIndex = -1;

        _tracked.Clear();
        for (int i = 0; i < newCount; i++)
            _tracked.Add(Key(children[i]));

        // Any change to the children ends a drag in progress, because the dragged and target
        // indexes refer to the old order.
        _draggedIndex = -1;
        _reorderTargetIndex = -1;
        // The result counts as a reset only when nothing matched and children exist. Losing every
        // key has no visual memory to animate from.
        return (matched == 0 && newCount > 0, arrived);
    }

    private bool IsPureRemoval(ReadOnlySpan<int> map)
    {
        // A pure removal needs fewer children than before and old indexes that strictly increase.
        // A single -1 (a new key) or any reordering fails the check.
        if (map.Length >= _tracked.Count) return false;
        int last = -1;
        for (int i = 0; i < map.Length; i++)
        {
            if (map[i] <= last) return false;
            last = map[i];
        }
        return true;
    }

    /// <summary>
    /// Items are keyed by their DataContext, falling back to the control itself, so identity
    /// survives a container being rebuilt.
    /// </summary>
    private static object Key(Control child) => child.DataContext ?? child;

    // One occurrence per key — duplicate keys pair off in order.
    private int IndexOfTracked(object key, bool[] taken)
    {
        for (int i = 0; i < _tracked.Count; i++)
            if (!taken[i] && Equals(_tracked[i], key)) return i;

        return -1;
    }

    private bool IsElevated(Control child) => _elevatedItem is not null && Equals(Key(child), _elevatedItem);

    private bool Matches(global::Avalonia.Controls.Controls children)
    {
        if (_tracked.Count != children.Count || _animator.Count != children.Count) return false;
        for (int i = 0; i < children.Count; i++)
            if (!Equals(_tracked[i], Key(children[i]))) return false;
        return true;
    }

    // A newly arrived tab grows out of its left neighbour's trailing edge instead of popping in at x=0.
    private TabSlot SeedFor(int index) =>
        index == _arrivalIndex
            ? _arrivalSlot
            : new TabSlot(index > 0 && index - 1 < _animator.Count ? _animator.Current(index - 1).Right : 0, 0);

    private TabSlot Slot(int index)
    {
        if (index < 0 || index >= _slots.Length || index >= Children.Count)
            return default;
        return _slots[index];
    }

    private double GapX()
    {
        if (_gapIndex < 0) return 0;
        // GapX assumes slots of equal width. Example: a gap at index 3 with 120-wide slots gives x
        // = 360.
        double step = Children.Count > 0 && _slots.Length > 0 ? _slots[0].Width : _gapWidth;
        return _gapIndex * step;
    }

    private double RestingExtent() =>
        TabStripLayout.Extent(_slots, Children.Count, _gapIndex, _gapWidth);

    private void RequestFrame()
    {
        if (_frameRequested)
            return;

        _frameRequested = true;
        int generation = _frameGeneration;

        // The callback captures the generation. A frame that arrives after a detach bumped the
        // generation is ignored.
        _clock.RequestFrame(TopLevel.GetTopLevel(this), now => OnFrame(generation, now));
    }

    private void OnFrame(int generation, TimeSpan now)
    {
        if (generation != _frameGeneration)
            return;

        _frameRequested = false;

        double deltaMs = _hasFrameTime ? (now - _lastFrameTime).TotalMilliseconds : 0;
        _lastFrameTime = now;
        _hasFrameTime = true;

        // A first frame, a clock that goes backwards, or a stall longer than 64 ms counts as one
        // 16 ms step. This keeps the easing from jumping.
        if (deltaMs <= 0 || deltaMs > MaxFrameMs)
            deltaMs = AssumedFrameMs;

        _animator.Tick(deltaMs);
        _extent.Tick(deltaMs);
        _scroll.Tick(deltaMs);

        // Slot positions changed — re-measure so desired width updates, then re-arrange.
        InvalidateMeasure();

        if (!IsSettled)
            RequestFrame();
    }

    // -- ITabSlotGeometry ----------------------------------------------------------------
    //
    // MouseUp drag talks to the panel through this interface, not through geometry. Centers and
    // widths are the resting slots; SlotCurrentX gives the eased position for hit-testing while the
    // board is still moving.

    int ITabSlotGeometry.Count => Children.Count;

    double ITabSlotGeometry.SlotCenter(int index) => Slot(index).Center;

    double ITabSlotGeometry.SlotWidth(int index) => Slot(index).Width;

    // Current (eased) X for hit-testing during an in-flight animation. Index-based so duplicate keys
    // keep separate occurrences.
    double ITabSlotGeometry.SlotCurrentX(int index)
    {
        if (index < 0 || index >= _animator.Count || index >= Children.Count)
            return Slot(index).X;
        return _animator.Current(index).X;
    }

    double ITabSlotGeometry.PreferredIncomingWidth(int count)
        => TabStripLayout.SlotWidth(Children.Count + Math.Max(count, 1), _measuredWidth, MinTabWidth, MaxTabWidth, 0);

    int ITabSlotGeometry.InsertIndexAt(double localX, bool atTravelFloor, bool atTravelCeiling)
    {
        int count = Math.Min(Children.Count, _slots.Length);
        if (_centers.Length != count) _centers = new double[count];
        // Rank centers of the resting strip, one step per rank, without the gap.
        for (int i = 0; i < count; i++) _centers[i] = i * _slots[i].Width + _slots[i].Width / 2;
        // A dead zone of 6 around each center keeps the insert index from flickering when the
        // pointer sits near a boundary.
        return TabDropCalculator.DeadZonedIndex(_centers, localX, _gapIndex, atTravelFloor, atTravelCeiling, 6);
    }

    void ITabSlotGeometry.SetDragged(int index, double offsetX, int targetIndex)
    {
        if (index < 0 || index >= Children.Count) return;

        _draggedIndex = index;
        // The target is clamped into the existing indexes. VisualIndex also clamps its result to
        // count − 1.
        _reorderTargetIndex = Math.Clamp(targetIndex, 0, Children.Count - 1);
        _draggedOffsetX = offsetX;

        // Must arrange again — the dragged child is snapped, not eased, so it tracks the pointer while
        // every other slot animates into the gap.
        InvalidateArrange();
    }

    void ITabSlotGeometry.SetGap(int index, double width)
    {
        // The gap index may equal Children.Count, which means a drop after the last tab.
        int clampedIndex = Math.Clamp(index, 0, Children.Count);
        if (_gapIndex == clampedIndex && EasedDouble.NearlyEquals(_gapWidth, width))
            return;
        _gapIndex = clampedIndex;
        _gapWidth = Math.Max(0, width);
        InvalidateMeasure();
    }

    void ITabSlotGeometry.ClearDragVisuals(bool seedArrival)
    {
        // A deferred reset so the other tabs can slide back out of the gap instead of snapping.
        _arrivalIndex = -1;
        if (seedArrival && _gapIndex >= 0)
        {
            // The vacated gap becomes the arrival seed, so the dropped tab lands where the gap was.
            _arrivalIndex = _gapIndex;
            // The seed takes its position and width from the gap before the gap is cleared below.
            // GapX reads _gapIndex.
            _arrivalSlot = new TabSlot(GapX(), _gapWidth);
        }

        if (_draggedIndex >= 0 && _draggedIndex < Children.Count)
            _elevatedItem = Key(Children[_draggedIndex]);

        _gapIndex = -1;
        _gapWidth = 0;
        _draggedIndex = -1;
        _reorderTargetIndex = -1;
        _draggedOffsetX = 0;
        InvalidateMeasure();
    }

    // -- Attach / detach -----------------------------------------------------------------

    protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);

        // First paint must not wait for a user action — the strip visibly settles over ~180 ms.
        if (!IsSettled)
            RequestFrame();

        var owner = this.FindAncestorOfType<TabsControl>();
        if (owner is null)
            return;

        _owner = owner;
        // A clock set directly, such as a test clock, is kept. Otherwise the owner's platform
        // clock replaces the default.
        if (!_clockAssigned)
            _clock = owner.DragPlatform.Clock;
        owner.AttachStripPanel(this);
    }

    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);
        // The generation is bumped to cancel any frame already requested. Clearing _frameRequested
        // lets a reattach request a new one.
        _frameGeneration++;
        _frameRequested = false;
        _owner?.DetachStripPanel(this);
        _owner = null;
    }

    // Rewires the selection and pointer watchers whenever the children change.
    protected override void ChildrenChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        base.ChildrenChanged(sender, e);
        // Handlers are moved off all old children and onto the new set, so a removed child never
        // keeps updating neighbour classes.
        WatchChildren();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property == MinTabWidthProperty || change.Property == MaxTabWidthProperty)
            EndCloseRun();
    }
}
