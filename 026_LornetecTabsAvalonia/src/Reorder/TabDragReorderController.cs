/*
 * Turns left-button gestures on a tab strip into one of three drags: an in-strip reorder, a
 * tear-off where the tab leaves the strip and is carried by a window, or a move of the whole
 * origin window, which can drop its tabs onto another strip. It also accepts drops from other
 * strips' gestures through the ITabDropTarget members. Pointer handlers drive a DragStateMachine;
 * StartDrag or StartWindowDrag builds a DragSession that holds the item, indices, windows and
 * hover target. UpdateDrag and the frame ticks then dispatch on the machine's phase, and EndDrag
 * routes to a reorder commit, CommitDetached, CancelDetached or EndWindowMove, all of which end in
 * FinishGesture. FinishGesture bumps the _gesture counter. Posted move loops, frame ticks and
 * carrier creation compare against that counter, so callbacks from an ended gesture stop. Closed
 * handlers on the origin, carrier and target windows end or redirect a drag that is in flight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Lornetec.Tabs.Avalonia.Controls;
using Lornetec.Tabs.Avalonia.Platform;

namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>
/// Owns every piece of drag state for one strip. Only one gesture is live at a time, and _session
/// is non-null only while a drag is past the threshold.
/// </summary>
internal sealed class TabDragReorderController : ITabDropTarget
{
    /// <summary>
    /// Both values only feed the HoverHysteresis below and are compared against Clock.NowMs, so
    /// they are milliseconds.
    /// </summary>
    private const double SettleMs = 90;
    private const double HoverDwellMs = 160;
    /// <summary>
    /// Compared squared against the squared press-to-pointer distance in strip DIPs. A delta of
    /// (3,4) gives 25 &lt;= 25 and stays pending, while (3,5) gives 34 and starts the drag.
    /// </summary>
    private const double DragThreshold = 5;
    /// <summary>
    /// Margin around the strip's bounds that TearOffGesture.Evaluate gets when it decides whether
    /// the pointer has left the strip.
    /// </summary>
    private const double StripTearOffSlack = 8;
    /// <summary>
    /// Within 24 DIPs of either viewport edge, each reorder or preview update scrolls the panel 12
    /// DIPs toward that edge.
    /// </summary>
    private const double AutoScrollEdgeBand = 24;
    private const double AutoScrollStep = 12;
    /// <summary>
    /// Margin for the second, looser drop-target probe. It lets a strip that is already hovered
    /// stay hovered slightly past its edge.
    /// </summary>
    private const double DropProbeSlack = 8;

    private readonly TabsControl _owner;
    private readonly ListBox _strip;
    private readonly DragStateMachine _machine = new();
    private readonly HoverHysteresis _hover = new(SettleMs, HoverDwellMs);
    /// <summary>
    /// Re-read from the owner at each press and gesture start, never in the middle of a drag.
    /// </summary>
    private ITabDragPlatform _platform;
    /// <summary>
    /// Index of the pressed tab, waiting for the threshold; -1 means no tab press is pending.
    /// </summary>
    private int _pendingIndex = -1;
    /// <summary>
    /// Coalesces frame requests so at most one OnDragTick is outstanding.
    /// </summary>
    private bool _dragTickPending;
    /// <summary>
    /// Set on detach. OnStripDetached then becomes idempotent, and a later attach knows to re-add
    /// the handlers it removed.
    /// </summary>
    private bool _stripDetached;
    /// <summary>
    /// Set by BeginWindowDrag; the next move past the threshold starts a window move instead of a
    /// reorder.
    /// </summary>
    private bool _pendingWindowGrab;
    /// <summary>
    /// Top level that received the extra window-grab handlers. Kept so DisarmWindowGrab removes
    /// them from the same element.
    /// </summary>
    private TopLevel? _armedRoot;
    private Point _pressPoint;
    private Point _lastLocalPoint;
    /// <summary>
    /// Press X in content coordinates (press X plus the scroll offset at drag start), so PinAt
    /// still tracks the tab correctly after auto-scroll.
    /// </summary>
    private double _pressContentX;
    /// <summary>
    /// Slot centers snapshotted at drag start. The array length also serves as the item count that
    /// ReorderMatchesCollection expects.
    /// </summary>
    private double[] _slotCenters = Array.Empty<double>();
    private DragSession? _session;
    private IPointer? _pointer;
    /// <summary>
    /// True only while this class releases capture itself, so OnPointerCaptureLost ignores that
    /// loss.
    /// </summary>
    private bool _releasingCapture;

    /// <summary>
    /// Gesture token; FinishGesture increments it, and every deferred callback captures it and
    /// bails out on mismatch.
    /// </summary>
    private int _gesture;
    private TopLevel? _keyboardRoot;
    private Window? _followWindow;
    private bool _inMoveLoop;
    private bool _moveLoopEnding;
    /// <summary>
    /// Incremented on each ScheduleMoveLoop, so only the most recently posted RunMoveLoop actually
    /// runs.
    /// </summary>
    private int _moveLoopToken;
    /// <summary>
    /// Set when the platform reports NotStarted, so a gesture does not keep re-posting a loop that
    /// cannot start. FinishGesture clears it.
    /// </summary>
    private bool _moveLoopUnavailable;
    /// <summary>
    /// Windows whose Closed event is currently subscribed. Kept so the right handler can be removed
    /// when a watch changes.
    /// </summary>
    private Window? _watchedOrigin;
    private Window? _watchedCarrier;
    private Window? _watchedTarget;

    /// <summary>
    /// Last state and target sent through Announce, used to suppress duplicate notifications.
    /// </summary>
    private DragState _publicState = DragState.None;
    private TabsControl? _publicTarget;

    /// <summary>
    /// Geometry of the dragged slot at drag start, in content coordinates; filled by
    /// TryCaptureLayout.
    /// </summary>
    private double _draggedRestingLeft;
    private double _draggedGrabLeft;
    private double _draggedWidth;
    private double _restingExtent;
    /// <summary>
    /// State of an incoming preview driven by another strip's gesture. Separate from _session,
    /// which belongs to this strip's own gesture.
    /// </summary>
    private int _previewIndex = -1;
    private int _previewCount = 1;
    private bool _previewActive;
    private Point _previewGrab;
    private bool _previewGhost;
    private PixelPoint? _previewScreen;

    public static TabDragReorderController Attach(TabsControl owner, ListBox strip) => new(owner, strip);

    /// <summary>
    /// A strip not yet in a Window is registered later, when OnStripAttached fires.
    /// </summary>
    private TabDragReorderController(TabsControl owner, ListBox strip)
    {
        _owner = owner;
        _strip = strip;
        _platform = owner.DragPlatform;
        AddInputHandlers();
        _strip.AttachedToVisualTree += OnStripAttached;
        _strip.DetachedFromVisualTree += OnStripDetached;
        if (_strip.GetVisualRoot() is Window)
        {
            RegisterInRegistry();
        }
    }

    private void OnStripAttached(object? sender, VisualTreeAttachmentEventArgs e)
    {
        // A strip that was detached lost its handlers in OnStripDetached, so they are added back
        // before it takes input again.
        if (_stripDetached)
        {
            _stripDetached = false;
            AddInputHandlers();
        }
        RegisterInRegistry();
    }

    private void AddInputHandlers()
    {
        // handledEventsToo lets presses and moves that the ListBoxItem has already handled still
        // reach the drag logic.
        _strip.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed, RoutingStrategies.Bubble, handledEventsToo: true);
        _strip.AddHandler(InputElement.PointerMovedEvent, OnPointerMoved, RoutingStrategies.Bubble, handledEventsToo: true);
        _strip.AddHandler(InputElement.PointerReleasedEvent, OnPointerReleased, RoutingStrategies.Bubble, handledEventsToo: true);
        _strip.AddHandler(InputElement.PointerCaptureLostEvent, OnPointerCaptureLost, RoutingStrategies.Bubble, handledEventsToo: true);
    }

    private void RegisterInRegistry()
    {
        // Only strips hosted in a Window take part in the registry; other top levels are skipped.
        if (TopLevel.GetTopLevel(_strip) is Window window)
        {
            TabStripRegistry.Register(_owner, _strip, window);
        }
    }

    private void OnStripDetached(object? sender, VisualTreeAttachmentEventArgs e)
    {
        if (_stripDetached)
        {
            return;
        }
        _stripDetached = true;

        // A limbo session already took the tab out of the origin collection, so cancelling has
        // nothing to put it back into. The drag commits to the carrier instead.
        if (_session is { InLimbo: true })
        {
            ForceCommitToCarrier();
        }
        else
        {
            EndDrag(commit: false, DragTrigger.WindowClosed);
        }

        TabStripRegistry.Unregister(_strip);
        _strip.RemoveHandler(InputElement.PointerPressedEvent, OnPointerPressed);
        _strip.RemoveHandler(InputElement.PointerMovedEvent, OnPointerMoved);
        _strip.RemoveHandler(InputElement.PointerReleasedEvent, OnPointerReleased);
        _strip.RemoveHandler(InputElement.PointerCaptureLostEvent, OnPointerCaptureLost);
    }

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // A second press while dragging is swallowed so it cannot start a competing gesture.
        if (_machine.IsDragging)
        {
            e.Handled = true;
            return;
        }
        // Every press starts from a clean slate: no pending tab, no armed window grab, machine
        // reset.
        _platform = _owner.DragPlatform;
        _pendingIndex = -1;
        DisarmWindowGrab();
        _machine.Reset();

        if (!e.GetCurrentPoint(_strip).Properties.IsLeftButtonPressed)
        {
            return;
        }
        // Presses on a Button or TextBox inside a tab stay with that control and never arm a drag.
        if (IsInsideInteractiveChild(e.Source as Visual))
        {
            return;
        }

        _owner.StripPanel?.EndCloseRun();
        ListBoxItem? item = ResolveContainer(e.Source as Visual);
        if (item == null)
        {
            return;
        }
        // -1 when the container does not belong to this strip's items.
        int index = _strip.IndexFromContainer(item);
        if (index < 0)
        {
            return;
        }

        _pendingIndex = index;
        ArmPress(e);
        // Arms the pending phase that OnPointerMoved waits on before it measures the threshold.
        _machine.TryTransition(DragTrigger.Press);
    }

    private void ArmPress(PointerEventArgs e)
    {
        // Pressing a tab in an inactive window activates that window first.
        if (TopLevel.GetTopLevel(_strip) is Window window && !_platform.Windows.IsActive(window))
        {
            _platform.Windows.Activate(window);
        }
        // Baseline for the threshold test, and later for PinAt through _pressContentX.
        _pressPoint = e.GetPosition(_strip);
    }

    private void OnPointerMoved(object? sender, PointerEventArgs e)
    {
        if (_machine.IsDragging)
        {
            // Pressing any other mouse button during a drag cancels it.
            if (IsForeignButtonDown(e))
            {
                EndDrag(commit: false, DragTrigger.Release);
                return;
            }
            UpdateDrag(e);
            return;
        }
        // Only a pending press, either of a tab or of an armed window grab, can turn into a drag.
        if (_machine.Phase != DragPhase.PendingDrag || (_pendingIndex < 0 && !_pendingWindowGrab))
        {
            return;
        }
        Point delta = e.GetPosition(_strip) - _pressPoint;
        if (delta.X * delta.X + delta.Y * delta.Y <= DragThreshold * DragThreshold)
        {
            return;
        }
        // An armed window grab wins over a tab press. BeginWindowDrag already cleared
        // _pendingIndex, so it has no competitor.
        if (_pendingWindowGrab)
        {
            StartWindowDrag(e);
            return;
        }
        StartDrag(e);
    }

    private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // Releasing a non-left button while left is up cancels rather than commits.
        if (IsForeignButtonRelease(e))
        {
            EndDrag(commit: false, DragTrigger.Release);
            return;
        }
        // Refreshes session.ScreenPoint from the release position, so commit target resolution
        // uses the landing point.
        if (_session is { } session)
        {
            ScreenOf(session, e);
        }
        // With no drag in flight this only clears pending state and capture.
        EndDrag(commit: true, DragTrigger.Release);
    }

    private bool IsForeignButtonDown(PointerEventArgs e)
    {
        PointerPointProperties properties = e.GetCurrentPoint(_strip).Properties;
        return properties.IsRightButtonPressed || properties.IsMiddleButtonPressed ||
               properties.IsXButton1Pressed || properties.IsXButton2Pressed;
    }

    private bool IsForeignButtonRelease(PointerReleasedEventArgs e)
    {
        var properties = e.GetCurrentPoint(_strip).Properties;
        // True only for a non-left button release while the left button is no longer held.
        return !properties.IsLeftButtonPressed
               && properties.PointerUpdateKind is PointerUpdateKind.RightButtonReleased
                   or PointerUpdateKind.MiddleButtonReleased
                   or PointerUpdateKind.XButton1Released
                   or PointerUpdateKind.XButton2Released;
    }

    private void OnPointerCaptureLost(object? sender, PointerCaptureLostEventArgs e)
    {
        // Capture is lost on purpose around the move loop and in ReleaseCapture; those losses must
        // not cancel the gesture.
        if (_releasingCapture || _inMoveLoop)
        {
            return;
        }
        EndDrag(commit: false, DragTrigger.CaptureLost);
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        // Only reachable during a drag: the handler is added in StartDrag or StartWindowDrag and
        // removed in FinishGesture.
        if (e.Key == Key.Escape)
        {
            EndDrag(commit: false, DragTrigger.Escape);
        }
    }

    private void StartDrag(PointerEventArgs e)
    {
        IList? itemsSource = _owner.ItemsSource;
        int index = _pendingIndex;
        _pendingIndex = -1;
        var container = index < 0 ? null : _strip.ContainerFromIndex(index);
        // The press index may be stale by now. Any mismatch, including a failed layout snapshot,
        // quietly drops the press.
        if (itemsSource == null || index < 0 || index >= itemsSource.Count
                || container == null || !TryCaptureLayout(itemsSource.Count, index))
        {
            _machine.Reset();
            return;
        }
        _platform = _owner.DragPlatform;

        object item = itemsSource[index];
        var origin = TopLevel.GetTopLevel(_strip) as Window;
        // ReorderTargetIndex starts equal to DragIndex, so a release with no slot change does not
        // move the item.
        _session = new DragSession(_owner, origin, item, index, _owner.SelectedItem)
        {
            DragIndex = index,
            ReorderTargetIndex = index,
            TabGrabOffset = e.GetPosition(container),
            OriginWindowPosition = origin?.Position,
        };
        // Example: press at X 120 with scroll offset 30 gives 150. Later auto-scroll changes
        // ScrollOffset, and PinAt compensates with it.
        _pressContentX = _pressPoint.X + ScrollOffset;

        _machine.TryTransition(DragTrigger.MoveBeyondThreshold);

        _pointer = e.Pointer;
        // Capture keeps moves and the release flowing to the strip after the pointer leaves it.
        _platform.PointerCapture.Capture(e.Pointer, _strip);
        _keyboardRoot = TopLevel.GetTopLevel(_strip);
        // Tunnel plus handledEventsToo lets Escape reach the controller even when a focused
        // control handles the key.
        _keyboardRoot?.AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel | RoutingStrategies.Bubble, handledEventsToo: true);

        WatchOrigin(_session.OriginWindow);

        _hover.Reset();
        Announce(DragState.ReorderDragging, null, item);
        // Applies the threshold-crossing position right away, so the tab jumps to the pointer
        // without waiting for another move.
        UpdateDrag(e);
    }

    /// <summary>
    /// Arms a single-click window move: the next pointer-move past the threshold opens
    /// the platform move loop (no reorder lap), and a lone click falls through.
    /// </summary>
    public void BeginWindowDrag(PointerEventArgs e)
    {
        if (_machine.IsDragging)
        {
            return;
        }
        DisarmWindowGrab();
        // Only a single left-click press arms a grab. Non-press events such as moves pass this
        // check.
        if (e is PointerPressedEventArgs press
                && (press.ClickCount != 1 || !press.GetCurrentPoint(_strip).Properties.IsLeftButtonPressed))
        {
            return;
        }
        IList? itemsSource = _owner.ItemsSource;
        if (itemsSource == null || itemsSource.Count == 0
                || TopLevel.GetTopLevel(_strip) is not Window)
        {
            return;
        }
        _platform = _owner.DragPlatform;
        _pendingIndex = -1;
        _machine.Reset();
        // If the machine refuses Press, no grab is armed and a click just falls through.
        if (!_machine.TryTransition(DragTrigger.Press))
        {
            return;
        }
        _pendingWindowGrab = true;
        ArmPress(e);
        // Handlers on the top level deliver moves and the release that happen outside the strip
        // before capture is taken.
        ArmWindowGrabListeners();
    }

    private void ArmWindowGrabListeners()
    {
        _armedRoot = TopLevel.GetTopLevel(_strip);
        if (_armedRoot == null)
        {
            return;
        }
        _armedRoot.AddHandler(InputElement.PointerMovedEvent, OnPointerMoved, RoutingStrategies.Bubble, handledEventsToo: true);
        _armedRoot.AddHandler(InputElement.PointerReleasedEvent, OnPointerReleased, RoutingStrategies.Bubble, handledEventsToo: true);
        _armedRoot.AddHandler(InputElement.PointerCaptureLostEvent, OnPointerCaptureLost, RoutingStrategies.Bubble, handledEventsToo: true);
    }

    private void DisarmWindowGrab()
    {
        // Cleared even when nothing was armed, so a stale flag never survives a reset.
        _pendingWindowGrab = false;
        TopLevel? root = _armedRoot;
        if (root == null)
        {
            return;
        }
        _armedRoot = null;
        root.RemoveHandler(InputElement.PointerMovedEvent, OnPointerMoved);
        root.RemoveHandler(InputElement.PointerReleasedEvent, OnPointerReleased);
        root.RemoveHandler(InputElement.PointerCaptureLostEvent, OnPointerCaptureLost);
    }

    private void StartWindowDrag(PointerEventArgs e)
    {
        DisarmWindowGrab();
        IList? itemsSource = _owner.ItemsSource;
        if (itemsSource == null || itemsSource.Count == 0 || TopLevel.GetTopLevel(_strip) is not Window origin)
        {
            // A vanished collection or window at threshold time cancels the armed grab.
            EndDrag(commit: false, DragTrigger.CaptureLost);
            return;
        }

        // The selected tab, or the first one, represents the window in the session and in
        // notifications.
        object item = _owner.SelectedItem ?? itemsSource[0];
        int index = itemsSource.IndexOf(item);
        _session = new DragSession(_owner, origin, item, index, _owner.SelectedItem)
        {
            DragIndex = index,
            ReorderTargetIndex = index,
            TabGrabOffset = GrabOffsetInContent(e),
            OriginWindowPosition = origin.Position,
        };

        // If the origin cannot become the follow window, or the machine refuses GrabWindow, the
        // half-built session is dropped before cancelling.
        if (!TryBeginWindowMove(e) || !_machine.TryTransition(DragTrigger.GrabWindow))
        {
            _session = null;
            _followWindow = null;
            EndDrag(commit: false, DragTrigger.CaptureLost);
            return;
        }

        _pointer = e.Pointer;
        _platform.PointerCapture.Capture(e.Pointer, _strip);
        _keyboardRoot = TopLevel.GetTopLevel(_strip);
        _keyboardRoot?.AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel | RoutingStrategies.Bubble, handledEventsToo: true);

        WatchOrigin(origin);
        _hover.Reset();
        Announce(DragState.WindowDragging, null, item);
        // Positions the window once, then hands motion to the platform move loop if one is
        // supported.
        UpdateFollow(e);
        ScheduleMoveLoop();
    }

    // ---- Layout snapshot -------------------------------------------------

    private bool TryCaptureLayout(int count, int dragIndex)
    {
        // The snapshot needs the panel's slot count to equal the collection count; otherwise
        // indices would not line up.
        ITabSlotGeometry? geometry = SlotGeometry;
        if (geometry == null || geometry.Count != count)
        {
            return false;
        }
        var centers = new double[count];
        double extent = 0;
        // Example: three 100-wide slots give centers 50, 150 and 250. The extent is the largest
        // right edge, 300.
        for (int i = 0; i < count; i++)
        {
            centers[i] = geometry.SlotCenter(i);
            extent = Math.Max(extent, centers[i] + geometry.SlotWidth(i) / 2);
        }
        _slotCenters = centers;
        _restingExtent = extent;
        _draggedWidth = geometry.SlotWidth(dragIndex);
        // Dragging slot 1 of that example gives a resting left edge of 150 - 50 = 100.
        _draggedRestingLeft = centers[dragIndex] - _draggedWidth / 2;
        // The slot's current rendered X, which PinAt uses as the starting left edge.
        // ApplyReorder's offsets are measured from the resting left instead.
        _draggedGrabLeft = geometry.SlotCurrentX(dragIndex);
        return true;
    }

    private Point GrabOffsetInContent(PointerEventArgs e)
    {
        TabStripPanel? panel = _owner.StripPanel;
        if (panel == null)
        {
            // Without a panel the raw strip position is used. Only X is ever converted to content
            // coordinates.
            return e.GetPosition(_strip);
        }
        Point viewport = e.GetPosition(panel);
        return viewport.WithX(panel.ViewportToContent(viewport.X));
    }

    private ITabSlotGeometry? SlotGeometry => _owner.StripPanel;

    /// <summary>
    /// Zero without a panel, so content and viewport coordinates coincide.
    /// </summary>
    private double ScrollOffset => _owner.StripPanel?.ScrollOffset ?? 0;

    // ---- Update dispatch -------------------------------------------------

    private void UpdateDrag(PointerEventArgs e)
    {
        // A dragging phase with no session cannot continue and is cancelled.
        if (_session is not { } session)
        {
            EndDrag(commit: false, DragTrigger.CaptureLost);
            return;
        }

        if (_machine.Phase == DragPhase.WindowDragging)
        {
            UpdateFollow(e);
            return;
        }

        if (_machine.Phase != DragPhase.ReorderDragging)
        {
            // Detached, preview and tearing phases hit-test other strips by screen point instead
            // of reordering.
            UpdateDetached(session, ScreenOf(session, e));
            return;
        }

        // A reorder is only valid while the collection still holds the dragged item at its slot.
        if (!ReorderMatchesCollection(session))
        {
            EndDrag(commit: false, DragTrigger.Escape);
            return;
        }

        Point localPoint = e.GetPosition(_strip);
        // Remembered so ReDragReorder can re-apply the reorder on frame ticks when the pointer has
        // not moved.
        _lastLocalPoint = localPoint;
        (double desiredLeft, double clampedLeft) = PinAt(localPoint);

        TearOffDecision decision = TearOffGesture.Evaluate(
            localPoint, new Rect(_strip.Bounds.Size), StripTearOffSlack, _slotCenters.Length, desiredLeft - clampedLeft);

        // If detaching is not possible, the code falls through to the window-move check and then
        // to a plain reorder.
        if (decision == TearOffDecision.TearOffMulti && TryDetach(session, e))
        {
            return;
        }
        if (decision == TearOffDecision.MoveWindowSingle && TryBeginWindowMove(e))
        {
            _machine.TryTransition(DragTrigger.GrabWindow);
            Announce(DragState.WindowDragging, null, session.Item);
            UpdateFollow(e);
            ScheduleMoveLoop();
            return;
        }

        // A failed tear-off or window move may have left the reorder phase, and then no slot
        // update is applied.
        if (!_machine.IsDragging)
        {
            return;
        }
        ApplyReorder(session, localPoint, desiredLeft, clampedLeft);
    }

    private bool ReorderMatchesCollection(DragSession session)
    {
        IList? itemsSource = _owner.ItemsSource;
        // Example: with 4 snapshotted centers, the collection must still have 4 items with the
        // dragged item at DragIndex. An insert or removal elsewhere fails this check.
        return itemsSource != null
               && itemsSource.Count == _slotCenters.Length
               && itemsSource.IndexOf(session.Item) == session.DragIndex;
    }

    /// <summary>
    /// The dragged tab's content-coordinate left edge while pinned under the cursor's grab
    /// point, as desired and as clamped to the strip.
    /// </summary>
    private (double Desired, double Clamped) PinAt(Point pos)
    {
        double viewportX = pos.X + ScrollOffset;
        // Example: grab left 100, press content X 120, pointer now at content X 200 gives desired
        // 180. With extent 300 and width 100, maxLeft is 200 and 180 is kept.
        double desiredLeft = _draggedGrabLeft + (viewportX - _pressContentX);
        // Math.Max keeps the clamp range valid when the dragged tab is wider than the resting
        // extent.
        double maxLeft = Math.Max(0, _restingExtent - _draggedWidth);
        return (desiredLeft, Math.Clamp(desiredLeft, 0, maxLeft));
    }

    private void ReDragReorder(DragSession session)
    {
        // After ClearDragVisuals the snapshot is empty, so a tick arriving after tear-off does
        // nothing here.
        if (!ReorderMatchesCollection(session))
        {
            return;
        }
        (double desiredLeft, double clampedLeft) = PinAt(_lastLocalPoint);
        ApplyReorder(session, _lastLocalPoint, desiredLeft, clampedLeft);
    }

    private void ApplyReorder(DragSession session, Point pos, double desiredLeft, double clampedLeft)
    {
        // The unclamped center picks the index, so dragging past the last slot still targets it
        // even while the visual stays clamped.
        double center = desiredLeft + _draggedWidth / 2;
        session.ReorderTargetIndex =
            TabReorderCalculator.ComputeTargetIndex(_slotCenters, session.DragIndex, center);

        ITabSlotGeometry? geometry = SlotGeometry;
        // The visual offset is relative to the resting left. Continuing the example, clamped 180
        // minus resting 100 shifts the tab 80 DIPs.
        geometry?.SetDragged(session.DragIndex, clampedLeft - _draggedRestingLeft, session.ReorderTargetIndex);

        AutoScrollAtEdge(PanelX(pos));
    }

    /// <summary>Strip-local -> panel-viewport conversion via the visual tree.</summary>
    private double PanelX(Point stripLocal)
    {
        TabStripPanel? panel = _owner.StripPanel;
        if (panel == null)
        {
            return stripLocal.X;
        }
        // A failed translation falls back to the strip X.
        return _strip.TranslatePoint(stripLocal, panel)?.X ?? stripLocal.X;
    }

    private void AutoScrollAtEdge(double viewportX)
    {
        TabStripPanel? panel = _owner.StripPanel;
        if (panel == null || !panel.IsOverflowing)
        {
            return;
        }
        // Auto-scroll applies only when the panel overflows.
        double step = EdgeScrollStep(viewportX, panel.ViewportWidth);
        if (step != 0 && panel.ScrollBy(step, false))
        {
            // A successful scroll shifts content under a still pointer, so a tick re-runs the
            // reorder or preview at the new offset.
            ScheduleDragTick();
        }
    }

    private static double EdgeScrollStep(double viewportX, double viewportWidth)
    {
        // Example with a viewport width of 400: X 10 scrolls -12, X 380 scrolls +12, and X 200
        // returns 0.
        if (viewportX <= AutoScrollEdgeBand)
        {
            return -AutoScrollStep;
        }
        return viewportX >= viewportWidth - AutoScrollEdgeBand ? AutoScrollStep : 0;
    }

    // ---- Tear-off commit -------------------------------------------------

    private bool TryDetach(DragSession session, PointerEventArgs e)
    {
        // A tear-off needs a window factory, a collection to remove from and an origin window; if
        // any is missing, the reorder continues.
        if (_owner.WindowFactory == null || _owner.ItemsSource == null || session.OriginWindow == null)
        {
            return false;
        }
        if (!_machine.TryTransition(DragTrigger.LeaveStrip))
        {
            return false;
        }

        // The reorder visuals and snapshot are cleared before the item leaves the collection.
        ClearDragVisuals();
        TabDetach.ToLimbo(_owner, session.Item, session.DragIndex);
        // InLimbo tells OnStripDetached to force a commit rather than cancel, since the item is no
        // longer in the origin.
        session.InLimbo = true;
        UpdateDetached(session, ScreenOf(session, e));
        return true;
    }

    private bool TryBeginWindowMove(PointerEventArgs e)
    {
        // Only a session with an origin window can move that window.
        if (_session is not { OriginWindow: { } origin } session)
        {
            return false;
        }
        ClearDragVisuals();
        // The origin itself becomes the carrier. CarrierIsOrigin makes BlockCount cover every tab
        // and keeps HideCarrier from hiding it.
        session.CarrierWindow = origin;
        session.CarrierTabs = _owner;
        session.CarrierIsOrigin = true;
        session.OriginWindowState = origin.WindowState;
        // Offset inside the window that stays under the pointer while it follows.
        session.GrabOffset = e.GetPosition(origin);
        _followWindow = origin;
        return true;
    }

    private void UpdateFollow(PointerEventArgs e)
    {
        if (_session is not { } session || _followWindow is not { } window)
        {
            return;
        }
        PixelPoint screen = ScreenOf(session, e);
        MoveFollowWindow(session, window, screen);
        UpdateWindowDragHover(session, screen);
    }

    private void MoveFollowWindow(DragSession session, Window window, PixelPoint screen)
    {
        IDragCoordinateMapper mapper = _platform.Coordinates;
        // FollowOrigin turns the pointer's screen point and the DIP grab offset into the window's
        // top-left, using that window's scaling.
        _platform.Positioner.RequestFollowPosition(
            window,
            mapper.FollowOrigin(screen, session.GrabOffset, mapper.WindowScaling(window)));
    }

    /// <summary>
    /// Posts the platform's native move loop for the follow window on the same pointer
    /// gesture. The loop returns when the button releases (<see cref="MoveLoopOutcome.Completed"/>)
    /// or when it is cancelled because the pointer entered a target strip
    /// (<see cref="MoveLoopOutcome.Cancelled"/>, then <see cref="ResumeAfterMoveLoop"/>).
    /// </summary>
    private void ScheduleMoveLoop()
    {
        // A loop already running, a loop that failed to start this gesture, no follow window, or
        // no platform support leaves motion to pointer events.
        if (_inMoveLoop || _moveLoopUnavailable || _followWindow is not { } window || !_platform.MoveLoop.IsSupported)
        {
            return;
        }
        int gesture = _gesture;
        int token = ++_moveLoopToken;

        // Runs on the dispatcher at Send priority rather than inside the current pointer handler.
        // The gesture and token captured here detect whether the post has gone stale.
        Dispatcher.UIThread.Post(() => RunMoveLoop(gesture, token, window), DispatcherPriority.Send);
    }

    private void RunMoveLoop(int gesture, int token, Window window)
    {
        // Stale posts are ignored: the gesture ended, a newer loop was scheduled, a loop is
        // running, or the follow window changed.
        if (gesture != _gesture || token != _moveLoopToken || _inMoveLoop
                || _session is not { } session || !ReferenceEquals(_followWindow, window))
        {
            return;
        }
        // _inMoveLoop is set before capture is released, so OnPointerCaptureLost ignores that
        // release.
        _inMoveLoop = true;
        _moveLoopEnding = false;
        ReleaseCaptureForMoveLoop();
        MoveLoopOutcome outcome;
        try
        {
            // Run returns only when the loop ends; moves during it arrive through OnMoveLoopMoved.
            outcome = _platform.MoveLoop.Run(window, OnMoveLoopMoved);
        }
        finally
        {
            _inMoveLoop = false;
        }

        // The gesture can end inside the loop, for example when a window closes; then the outcome
        // no longer applies.
        if (gesture != _gesture)
        {
            return;
        }
        switch (outcome)
        {
            case MoveLoopOutcome.Cancelled:
                // Cancelled means the pointer reached a target strip, and hover handling continues
                // under pointer capture.
                ResumeAfterMoveLoop(session, window);
                break;
            case MoveLoopOutcome.Completed:
                ClearHoverPreview();
                EndDrag(commit: true, DragTrigger.Release);
                break;
            case MoveLoopOutcome.Aborted:
                EndDrag(commit: false, DragTrigger.Escape);
                break;
            case MoveLoopOutcome.NotStarted:
                _moveLoopUnavailable = true; // do not retry every poll
                // Without a loop, capture returns to the strip and ordinary pointer moves keep
                // positioning the window.
                RecaptureStrip();
                break;
            default:
                // Every known outcome is handled above; any other value is a programming error.
                throw new InvalidOperationException($"Unhandled move loop outcome {outcome}.");
        }
    }

    /// <summary>
    /// Called from inside the move loop for each move; the loop positions the window itself,
    /// this only records the point and hit-tests. The first target-strip entry ends the loop.
    /// </summary>
    private void OnMoveLoopMoved(PixelPoint screen)
    {
        if (_session is not { } session || !_inMoveLoop || _followWindow is not { } window)
        {
            return;
        }
        // Recording the point lets ResumeAfterMoveLoop and the frame ticks continue from where the
        // loop stopped.
        session.ScreenPoint = screen;
        // _moveLoopEnding makes sure only the first hit on a target strip asks the platform to
        // cancel.
        if (_moveLoopEnding || ResolveHoverTarget(screen, out _) is not { })
        {
            return;
        }
        _moveLoopEnding = true;
        _platform.MoveLoop.Cancel(window);
    }

    private void ResumeAfterMoveLoop(DragSession session, Window window)
    {
        // Restores the capture that RunMoveLoop released before the loop.
        RecaptureStrip();
        if (session.ScreenPoint is not { } screen)
        {
            return;
        }
        if (_machine.Phase != DragPhase.WindowDragging)
        {
            UpdateDetached(session, screen);
            return;
        }
        // The loop moved the window itself, so the grab offset is re-derived from the window's
        // actual position, converted from pixels to DIPs.
        IDragCoordinateMapper mapper = _platform.Coordinates;
        session.GrabOffset = mapper.ToDip((PixelVector)(screen - window.Position), mapper.WindowScaling(window));
        UpdateWindowDragHover(session, screen);
    }

    /// <summary>Recaptures the strip after the move loop released capture; no-op without a gesture pointer.</summary>
    private void RecaptureStrip()
    {
        if (_pointer != null)
        {
            _platform.PointerCapture.Capture(_pointer, _strip);
        }
    }

    private void ReleaseCaptureForMoveLoop()
    {
        // Unlike ReleaseCapture, this keeps _pointer so RecaptureStrip can take capture back
        // afterwards.
        IPointer? pointer = _pointer;
        if (pointer == null)
        {
            return;
        }
        _releasingCapture = true;
        try
        {
            _platform.PointerCapture.Release(pointer);
        }
        finally
        {
            _releasingCapture = false;
        }
    }

    private PixelPoint ScreenOf(DragSession session, PointerEventArgs e)
    {
        if (session.OriginWindow is not { } origin)
        {
            // Without an origin window the last recorded point is reused, or the default point if
            // none was recorded.
            return session.ScreenPoint.GetValueOrDefault();
        }
        var screen = _platform.Coordinates.ToScreen(origin, e.GetPosition(origin));
        session.ScreenPoint = screen;
        return screen;
    }

    private void UpdateDetached(DragSession session, PixelPoint screen)
    {
        TabsControl? target = ResolveHoverTarget(screen, out TabsControl? anyStrip);

        // SwapTarget ends any previous target's preview before a new one begins.
        bool changed = SwapTarget(session, target);
        if (target != null)
        {
            if (changed)
            {
                EnterTarget(session, target, screen);
            }
            else
            {
                DrivePreview(session, target, screen, changed: false);
            }
        }
        else if (anyStrip == null && (changed || _machine.Phase == DragPhase.Detached))
        {
            LeaveTarget(session, screen);
        }

        // Entering or leaving can end the gesture, for example through CancelDetached, so the
        // session is re-checked before the carrier is moved.
        if (_session != null
                && session.CarrierWindow is { } carrier
                && !session.CarrierHidden)
        {
            MoveFollowWindow(session, carrier, screen);
        }
    }

    /// <summary>
    /// Hit-tests the strip under the pointer, exactly and then with
    /// <see cref="DropProbeSlack"/>, and settles it with hysteresis. <paramref name="anyStrip"/>
    /// is set whenever a strip is under the pointer at all, even one settling away.
    /// </summary>
    private TabsControl? ResolveHoverTarget(PixelPoint screen, out TabsControl? anyStrip)
    {
        IDropTargetProbe probe = _platform.DropTargets;
        // Probe at exact position; a miss or a different strip triggers the slack probe below,
        // which can keep the current hover strip slightly beyond its edge.
        anyStrip = probe.Probe(_owner.Partition, _followWindow, screen, 0);
        TabsControl? region = ReferenceEquals(anyStrip, _hover.Current)
            ? anyStrip
            : probe.Probe(_owner.Partition, _followWindow, screen, DropProbeSlack);
        // The hysteresis may still report the previous strip, or none, until the new region has
        // held long enough.
        var target = _hover.Update(_platform.Clock.NowMs, region) as TabsControl;
        if (_hover.Settling)
        {
            // While settling, a tick re-evaluates the hover even when the pointer stops moving.
            ScheduleDragTick();
        }
        return target;
    }

    /// <summary>Coalesced frame request so motion-free gestures keep re-hovering and re-driving.</summary>
    private void ScheduleDragTick()
    {
        // Nothing to re-drive without either an own session or an incoming preview.
        if (_dragTickPending || (_session == null && !_previewActive))
        {
            return;
        }
        _dragTickPending = true;
        int gesture = _gesture;
        _platform.Clock.RequestFrame(TopLevel.GetTopLevel(_strip), _ => OnDragTick(gesture));
    }

    private void OnDragTick(int gesture)
    {
        if (gesture != _gesture)
        {
            // A tick from an ended gesture is ignored. FinishGesture has already reset
            // _dragTickPending.
            return;
        }
        _dragTickPending = false;
        if (_session is { } session)
        {
            ReHover(session, _machine.Phase, session.ScreenPoint);
        }
        else if (_previewActive && _previewScreen is { } screen)
        {
            UpdatePreview(screen);
        }
    }

    /// <summary>
    /// Re-evaluates the current pointer position: internal reorder, window-move hover, or
    /// the detached target hover, depending on the phase.
    /// </summary>
    private void ReHover(DragSession session, DragPhase phase, PixelPoint? screen)
    {
        // During the move loop only the hit-test runs; the loop owns the window position.
        if (_inMoveLoop)
        {
            if (screen is { } moveScreen)
            {
                OnMoveLoopMoved(moveScreen);
            }
            return;
        }

        if (phase == DragPhase.ReorderDragging)
        {
            ReDragReorder(session);
            return;
        }
        // The detached and window phases need a screen point; before any is recorded there is
        // nothing to evaluate.
        if (screen is not { } stripScreen)
        {
            return;
        }
        if (phase == DragPhase.WindowDragging)
        {
            UpdateWindowDragHover(session, stripScreen);
        }
        else if (phase is DragPhase.Detached or DragPhase.LiveInsertPreview or DragPhase.TearingOff)
        {
            UpdateDetached(session, stripScreen);
        }
    }

    /// <summary>Swaps the hover target, clearing the previous target's indicator. Returns whether it changed.</summary>
    private bool SwapTarget(DragSession session, TabsControl? target)
    {
        // Same target, including both null, is not a change and keeps the existing preview.
        if (ReferenceEquals(target, session.Target))
        {
            return false;
        }
        session.Target?.EndDropPreview();
        session.Target = target;
        // The target's selection is recorded before the preview can change it.
        session.TargetPriorSelection = target?.SelectedItem;
        session.TargetWindow = WindowOf(target);
        // -1 means no accepted insert position yet, until the new target's preview is driven.
        session.InsertIndex = -1;
        WatchTarget(session.TargetWindow);
        return true;
    }

    private void DrivePreview(DragSession session, TabsControl? target, PixelPoint screen, bool changed)
    {
        if (target == null)
        {
            return;
        }
        // A changed target begins a preview, with a ghost only when a separate carrier exists;
        // otherwise it is updated. A -1 result means the target declined.
        session.InsertIndex = changed
            ? target.BeginDropPreview(
                session.Item, _owner.HeaderTemplate, screen, session.TabGrabOffset,
                !session.CarrierIsOrigin, BlockCount(session))
            : target.UpdateDropPreview(screen);
    }

    /// <summary>Tabs this gesture will move: the block (all tabs) while the whole window follows.</summary>
    private int BlockCount(DragSession session)
        => session.CarrierIsOrigin ? Math.Max(1, _owner.ItemsSource?.Count ?? 1) : 1;

    private void EnterTarget(DragSession session, TabsControl target, PixelPoint screen)
    {
        DrivePreview(session, target, screen, changed: true);
        if (session.InsertIndex < 0)
        {
            // The indicator declined: treat the strip as a miss and tear off at the pointer.
            SwapTarget(session, null);
            LeaveTarget(session, screen);
            return;
        }
        // When the phase is already LiveInsertPreview, as after a target-to-target swap, no
        // transition is needed. A refused transition withdraws the preview just begun.
        if (_machine.Phase != DragPhase.LiveInsertPreview
            && !_machine.TryTransition(DragTrigger.EnterStrip))
        {
            target.EndDropPreview();
            return;
        }
        // The hidden carrier is represented by the target's preview until the pointer leaves.
        HideCarrier(session);
        Announce(DragState.LiveInsertPreview, target, session.Item);
    }

    private void LeaveTarget(DragSession session, PixelPoint? screen)
    {
        _machine.TryTransition(DragTrigger.LeaveTarget);
        Announce(DragState.TearingOff, null, session.Item);
        // Leaving a target needs a carrier to follow the pointer; the move loop is rescheduled for
        // it.
        if (EnsureCarrier(session, screen))
        {
            ScheduleMoveLoop();
        }
        else if (_session != null)
        {
            // With no carrier possible the drag is cancelled, unless carrier creation already
            // ended the gesture.
            CancelDetached(session);
        }
    }

    /// <summary>
    /// Hides the carrier while its tab hovers a target: the indicator represents it there.
    /// The origin window never hides.
    /// </summary>
    private void HideCarrier(DragSession session)
    {
        if (session.CarrierWindow is not { } window || session.CarrierIsOrigin || session.CarrierHidden)
        {
            return;
        }
        _platform.FollowWindows.Hide(window);
        session.CarrierHidden = true;
        // The positioner is reset so later follow requests start fresh when the carrier is
        // revealed.
        _platform.Positioner.Reset();
    }

    /// <summary>
    /// Ensures a carrier window exists: reveals the hidden one, or creates a new one.
    /// Returns false when no carrier can be made.
    /// </summary>
    private bool EnsureCarrier(DragSession session, PixelPoint? screen)
    {
        IDragCoordinateMapper mapper = _platform.Coordinates;
        IFollowWindowPresenter presenter = _platform.FollowWindows;
        if (session.CarrierWindow is { } carrier)
        {
            if (session.CarrierHidden)
            {
                double scaling = mapper.WindowScaling(carrier);
                // Revealed at the pointer when a screen point is known, otherwise at the carrier's
                // current position.
                presenter.Reveal(
                    carrier,
                    screen is { } revealAt
                        ? mapper.FollowOrigin(revealAt, session.GrabOffset, scaling)
                        : carrier.Position);
                session.CarrierHidden = false;
            }
            return true;
        }

        Window? origin = session.OriginWindow;
        if (origin == null)
        {
            return false;
        }
        CarrierPlacement? placement = screen is { } place
            ? new CarrierPlacement(place, session.TabGrabOffset, mapper.ScalingAt(place, origin))
            : null;
        int gesture = _gesture;
        // Creates a new window holding the item. The gesture token taken just before detects
        // whether the gesture ended during creation.
        CarrierHandle? handle = TabCarrier.Create(_owner, origin, session.Item, presenter, placement);
        if (handle == null)
        {
            return false;
        }
        if (_gesture != gesture)
        {
            // The gesture ended while the carrier was being created: discard it.
            TabCarrier.Dissolve(presenter, handle.Tabs, handle.Window, session.Item);
            return false;
        }
        session.CarrierTabs = handle.Tabs;
        session.CarrierWindow = handle.Window;
        // The new carrier's own grab offset replaces the origin-based one, and the carrier becomes
        // the window that follows and is watched.
        session.GrabOffset = handle.GrabOffset;
        _followWindow = handle.Window;
        WatchCarrier(handle.Window);
        TabCarrier.AnnounceTornOff(_owner, origin, session.Item, handle.Window);
        return true;
    }

    /// <summary>Window-move hover: drives the target strip's indicator and restarts the move loop on leaving it.</summary>
    private void UpdateWindowDragHover(DragSession session, PixelPoint screen)
    {
        TabsControl? target = ResolveHoverTarget(screen, out _);
        bool changed = SwapTarget(session, target);
        DrivePreview(session, target, screen, changed);
        Announce(DragState.WindowDragging, target, session.Item);
        // Only leaving a target, as opposed to entering one, restarts the move loop.
        if (changed && target == null)
        {
            ScheduleMoveLoop();
        }
    }

    /// <summary>
    /// Final target resolution for a release: the held target stays only if the pointer is
    /// still over it and its indicator, re-driven at the landing point, accepts the drop.
    /// </summary>
    private void ResolveCommitTarget(DragSession session)
    {
        TabsControl? held = session.Target;
        // The held target is re-checked with an exact probe at the landing point, and its preview
        // must still accept the drop there.
        if (held != null && session.InsertIndex >= 0
                && session.ScreenPoint is { } point
                && ReferenceEquals(_platform.DropTargets.Probe(_owner.Partition, _followWindow, point, 0), held))
        {
            DrivePreview(session, held, point, changed: false);
            if (session.InsertIndex >= 0)
            {
                return;
            }
        }
        // Any failed check drops the target, so the release becomes a tear-off or a plain window
        // move.
        SwapTarget(session, null);
    }

    // ---- Finish ----------------------------------------------------------

    private void EndDrag(bool commit, DragTrigger trigger)
    {
        // Covers ends that come from outside the loop, such as a window close or the capture
        // handlers.
        if (_inMoveLoop && _followWindow is { } moveLoopWindow)
        {
            // Defensive: ending a drag cancels a live platform move loop.
            _platform.MoveLoop.Cancel(moveLoopWindow);
        }

        if (!_machine.IsDragging)
        {
            // No gesture in flight: drop the pending press and any capture.
            _pendingIndex = -1;
            DisarmWindowGrab();
            // The trigger still goes to the machine so a pending press resolves.
            _machine.TryTransition(trigger);
            ReleaseCapture();
            return;
        }

        // If EndDragCore already called FinishGesture, the token moved and the finally block skips
        // a second cleanup.
        int gesture = _gesture;
        try
        {
            EndDragCore(commit, trigger);
        }
        finally
        {
            // Paths that finished the gesture themselves advanced the token; otherwise clean up here.
            if (_gesture == gesture)
            {
                FinishGesture();
            }
        }
    }

    private void EndDragCore(bool commit, DragTrigger trigger)
    {
        DragSession session = _session!;
        DragPhase phaseBefore = _machine.Phase;

        // A release while the hover is still settling re-evaluates the last screen point first.
        if (commit && trigger == DragTrigger.Release && phaseBefore != DragPhase.ReorderDragging
                && _hover.Settling && session.ScreenPoint is { } point)
        {
            ReHover(session, phaseBefore, point);
        }

        // The phase before the trigger is kept separately because the branches below dispatch on
        // it.
        _machine.TryTransition(trigger);

        // A release confirms the drop target at the final position.
        if (commit && trigger == DragTrigger.Release
                && phaseBefore != DragPhase.ReorderDragging)
        {
            ResolveCommitTarget(session);
        }

        if (phaseBefore == DragPhase.WindowDragging)
        {
            EndWindowMove(session, commit);
        }
        else if (phaseBefore is DragPhase.Detached or DragPhase.LiveInsertPreview or DragPhase.TearingOff)
        {
            if (commit)
            {
                CommitDetached(session);
            }
            else
            {
                CancelDetached(session);
            }
        }
        else
        {
            // Example: dragging index 1 to target 3 calls MoveItem(1, 3). The move is skipped if
            // the collection changed under the drag or the target equals the start.
            bool shouldCommit = commit && ReorderMatchesCollection(session)
                                && session.ReorderTargetIndex != session.DragIndex;
            // Visuals are cleared before MoveItem so the slot offsets are not applied to the
            // reordered items.
            ClearDragVisuals();
            if (shouldCommit)
            {
                _owner.MoveItem(session.DragIndex, session.ReorderTargetIndex);
            }
            Announce(DragState.None, null, session.Item);
            FinishGesture();
        }
    }

    private void CommitDetached(DragSession session)
    {
        IFollowWindowPresenter presenter = _platform.FollowWindows;
        int entryGesture = _gesture;
        TabsControl? target = session.Target;
        if (target != null && session.TargetWindow is { } targetWindow
            && (session.CarrierWindow ?? session.OriginWindow) is { } carrierWindow)
        {
            var commit = target.CommitDropPreview();
            Window? priorCarrier = session.CarrierWindow;
            var priorTabs = session.CarrierTabs;
            // A separate carrier window docks its own tabs; otherwise the tab comes from the
            // origin and the last Dock argument is true.
            bool movingCarrier = priorTabs != null && !session.CarrierIsOrigin;
            DockResult result = TabDockCoordinator.Dock(
                movingCarrier ? priorTabs! : session.Origin, carrierWindow,
                session.Item, target, targetWindow, commit.Index, !movingCarrier);
            if (result.Docked)
            {
                _platform.Windows.Activate(targetWindow);
                // With no carrier, the origin is closed only when Dock reports the source window
                // should close.
                Window? emptiedOrigin = priorCarrier == null && result.CloseSourceWindow
                    ? session.OriginWindow
                    : null;
                // After a carrier docks, the origin may be left empty; it is closed unless it
                // already closed during the gesture.
                Window? originToClose = movingCarrier && !session.OriginClosed
                    ? session.OriginWindow
                    : null;
                Announce(DragState.None, target, session.Item);
                // The gesture is finished before the dissolve and close run. They are posted to
                // the dispatcher to run after the current handler.
                FinishGesture();
                if (priorCarrier != null)
                {
                    Dispatcher.UIThread.Post(() =>
                    {
                        TabCarrier.Dissolve(presenter, priorTabs, priorCarrier, null);
                        if (originToClose != null)
                        {
                            TabDetach.CloseEmptiedOrigin(session.Origin, originToClose);
                        }
                    });
                }
                else if (emptiedOrigin != null)
                {
                    Dispatcher.UIThread.Post(() => presenter.Close(emptiedOrigin));
                }
                return;
            }
        }

        // Without a docked target, the drop falls back to leaving the tab in a carrier window; if
        // none can be made, the drag is cancelled.
        if (!EnsureCarrier(session, session.ScreenPoint))
        {
            if (_session != null)
            {
                CancelDetached(session);
            }
            return;
        }
        if (_gesture != entryGesture)
        {
            // The gesture ended while the fallback carrier was being created: nothing to complete here.
            return;
        }

        // The origin gave up its tab, and TabDetach decides whether the emptied origin closes.
        if (!session.OriginClosed && session.OriginWindow is { } origin)
        {
            TabDetach.CloseEmptiedOrigin(session.Origin, origin);
        }
        if (session.CarrierWindow is { } materialized)
        {
            _platform.Windows.Activate(materialized);
        }
        Announce(DragState.None, null, session.Item);
        FinishGesture();
    }

    private void CancelDetached(DragSession session)
    {
        // A torn-off tab whose origin has no collection left has nowhere to return, so cancelling
        // becomes a detached commit.
        if (!session.CarrierIsOrigin && !session.OriginClosed && session.Origin.ItemsSource == null)
        {
            // The origin lost its items during the gesture: nothing to restore, so complete
            // the drop as a detached commit.
            session.OriginClosed = true;
            ClearHoverPreview();
            CommitDetached(session);
            return;
        }
        TabsControl? priorTarget = session.Target;
        // Restore puts the tab and windows back from the session; the prior target is kept so
        // Announce can notify it.
        DragOriginRestore.Restore(session, _platform);
        Announce(DragState.None, priorTarget, session.Item);
        FinishGesture();
    }

    private void EndWindowMove(DragSession session, bool commit)
    {
        if (commit)
        {
            TabsControl? target = session.Target;
            if (target != null && session.TargetWindow is { } targetWindow
                && session.OriginWindow is { } originWindow)
            {
                // Every non-null tab of the origin moves. One tab uses Dock, several use
                // DockRange, both into the target's committed preview index.
                IReadOnlyList<object> block = SourceBlock();
                var preview = target.CommitDropPreview();
                DockResult result = block.Count == 1
                    ? TabDockCoordinator.Dock(_owner, originWindow, block[0], target, targetWindow,
                        preview.Index, true)
                    : TabDockCoordinator.DockRange(_owner, originWindow, block, target, targetWindow,
                        preview.Index, true);
                _platform.Windows.Activate(targetWindow);
                Announce(DragState.None, target, session.Item);
                var presenter = _platform.FollowWindows;
                // The origin closes only when the dock reports it should; the close is posted
                // after FinishGesture.
                Window? toClose = result.CloseSourceWindow ? originWindow : null;
                FinishGesture();
                if (toClose != null)
                {
                    Dispatcher.UIThread.Post(() => presenter.Close(toClose));
                }
                return;
            }
        }

        // A committed move with no target leaves the window where it was moved; only a cancel
        // restores it.
        if (!commit)
        {
            DragOriginRestore.Restore(session, _platform);
        }
        Announce(DragState.None, session.Target, session.Item);
        FinishGesture();
    }

    /// <summary>Whole collection in order: the all-tabs block a window move dragged.</summary>
    private IReadOnlyList<object> SourceBlock()
    {
        IList? itemsSource = _owner.ItemsSource;
        if (itemsSource == null)
        {
            return Array.Empty<object>();
        }
        var block = new List<object>(itemsSource.Count);
        foreach (object? candidate in itemsSource)
        {
            // Null entries are skipped and the remaining items keep collection order.
            if (candidate != null)
            {
                block.Add(candidate);
            }
        }
        return block;
    }

    /// <summary>Raises the drag-state change on the involved controls; no-op when nothing changed.</summary>
    private void Announce(DragState next, TabsControl? current, object? item)
    {
        DragState previous = _publicState;
        TabsControl? previousTarget = _publicTarget;
        // No event is raised when both state and target are unchanged.
        if (next == previous && ReferenceEquals(current, previousTarget))
        {
            return;
        }
        _publicState = next;
        _publicTarget = current;

        var args = new DragStateChangedEventArgs(previous, next, item, _owner, current);
        _owner.RaiseDragStateChanged(args);
        // Each involved control gets the same args once: the owner, then the current target, then
        // a previous target that differs from both.
        if (current != null && !ReferenceEquals(current, _owner))
        {
            current.RaiseDragStateChanged(args);
        }
        if (previousTarget != null && !ReferenceEquals(previousTarget, _owner) && !ReferenceEquals(previousTarget, current))
        {
            previousTarget.RaiseDragStateChanged(args);
        }
    }

    private void ClearDragVisuals()
    {
        SlotGeometry?.ClearDragVisuals(false);
        // The emptied snapshot makes ReorderMatchesCollection fail for any non-empty collection,
        // which stops later reorder re-drives.
        _slotCenters = Array.Empty<double>();
        _restingExtent = 0;
    }

    /// <summary>Advances the gesture token: every in-flight pump (move loop, tick, reentrant dock) sees itself orphaned and stops.</summary>
    private void FinishGesture()
    {
        // The token is advanced first, so callbacks reentered by the steps below already see the
        // gesture as finished.
        _gesture++;
        ClearHoverPreview();
        WatchOrigin(null);
        WatchCarrier(null);
        _keyboardRoot?.RemoveHandler(InputElement.KeyDownEvent, OnKeyDown);
        _keyboardRoot = null;
        _session = null;
        _followWindow = null;
        _pendingIndex = -1;
        DisarmWindowGrab();
        _dragTickPending = false;
        _moveLoopUnavailable = false;
        // The public state is reset without raising an event; the caller has already announced the
        // final state.
        _publicState = DragState.None;
        _publicTarget = null;
        _machine.Reset();
        _platform.Positioner.Reset();
        ReleaseCapture();
    }

    private void ReleaseCapture()
    {
        if (_pointer == null)
        {
            return;
        }
        _releasingCapture = true;
        try
        {
            _platform.PointerCapture.Release(_pointer);
        }
        finally
        {
            _releasingCapture = false;
            // Clearing _pointer means RecaptureStrip does nothing after the gesture has finished.
            _pointer = null;
        }
    }

    private void ClearHoverPreview()
    {
        if (_session is { } session)
        {
            // The target's preview ends and its insert index returns to -1.
            session.Target?.EndDropPreview();
            session.Target = null;
            session.TargetWindow = null;
            session.InsertIndex = -1;
        }
        _hover.Reset();
        WatchTarget(null);
    }

    // ---- Window watches --------------------------------------------------

    private void WatchOrigin(Window? window)
    {
        if (ReferenceEquals(_watchedOrigin, window))
        {
            return;
        }
        if (_watchedOrigin != null)
        {
            // Origin closes are handled by their own handler, so the origin watch is kept apart
            // from the generic Watch slots.
            _watchedOrigin.Closed -= OnOriginWindowClosed;
        }
        _watchedOrigin = window;
        if (window != null)
        {
            window.Closed += OnOriginWindowClosed;
        }
    }

    private void WatchCarrier(Window? window) => Watch(ref _watchedCarrier, window, OnCarrierWindowClosed);

    private void WatchTarget(Window? window) => Watch(ref _watchedTarget, window, OnTargetWindowClosed);

    private void Watch(ref Window? slot, Window? window, EventHandler handler)
    {
        // A carrier or target that is the origin window is not watched again, so only
        // OnOriginWindowClosed handles its closing.
        if (ReferenceEquals(window, _watchedOrigin))
        {
            window = null;
        }
        if (ReferenceEquals(slot, window))
        {
            return;
        }
        if (slot != null)
        {
            slot.Closed -= handler;
        }
        slot = window;
        if (window != null)
        {
            window.Closed += handler;
        }
    }

    private void OnOriginWindowClosed(object? sender, EventArgs e)
    {
        // A reorder only touches the origin, so losing it cancels. In other phases the tab has
        // left and is committed to its carrier.
        if (_machine.Phase == DragPhase.ReorderDragging)
        {
            EndDrag(commit: false, DragTrigger.WindowClosed);
        }
        else
        {
            ForceCommitToCarrier();
        }
    }

    /// <summary>
    /// The origin window closed while its tab had left the strip: the drag commits to the
    /// carrier window, which survives.
    /// </summary>
    private void ForceCommitToCarrier()
    {
        if (_session is { } session)
        {
            // OriginClosed stops the commit path from closing the origin a second time.
            session.OriginClosed = true;
        }
        ClearHoverPreview();
        EndDrag(commit: true, DragTrigger.WindowClosed);
    }

    private void OnCarrierWindowClosed(object? sender, EventArgs e)
    {
        // Losing the carrier window cancels the drag and restores the origin.
        EndDrag(commit: false, DragTrigger.WindowClosed);
    }

    private void OnTargetWindowClosed(object? sender, EventArgs e)
    {
        if (_session is not { } session || !_machine.IsDragging)
        {
            return;
        }
        session.Target?.EndDropPreview();
        // The public target is cleared so the next Announce reports a change instead of naming a
        // closed window.
        if (ReferenceEquals(_publicTarget, session.Target))
        {
            _publicTarget = null;
        }
        session.Target = null;
        session.TargetWindow = null;
        session.TargetPriorSelection = null;
        session.InsertIndex = -1;
        _hover.Reset();
        WatchTarget(null);
        // With the target gone, a detached or previewing tab needs a carrier window under the
        // pointer again.
        if (_machine.Phase is DragPhase.Detached or DragPhase.LiveInsertPreview)
        {
            LeaveTarget(session, session.ScreenPoint);
        }
    }

    private static Window? WindowOf(TabsControl? tabs) => tabs == null ? null : TopLevel.GetTopLevel(tabs) as Window;

    // ---- Preview drive (outside-gesture sessions) ------------------------

    int ITabDropTarget.BeginPreview(
        object item, IDataTemplate? header, PixelPoint screen, Point tabGrabOffset, bool ghost, int incoming)
    {
        // A new incoming preview replaces any earlier one without seeding an arrival.
        EndPreview(seedArrival: false);
        _owner.StripPanel?.EndCloseRun();
        // A reorder gesture owns the strip's slots; an incoming preview must not write into them.
        if (_machine.Phase == DragPhase.ReorderDragging)
        {
            // A running reorder of this strip owns the slot offsets; -1 tells the caller this
            // strip declines.
            return -1;
        }
        IList? itemsSource = _owner.ItemsSource;
        // The preview needs the panel's slots to match the collection one-for-one.
        if (itemsSource == null || SlotGeometry is not { } geometry || geometry.Count != itemsSource.Count)
        {
            return -1;
        }
        _previewActive = true;
        // At least one slot is reserved even when the caller reports zero incoming tabs.
        _previewCount = Math.Max(1, incoming);
        _previewGrab = tabGrabOffset;
        // A ghost is shown only when the caller requests one and the owner agrees to show it.
        _previewGhost = ghost && _owner.ShowGhost(item, header);
        return UpdatePreview(screen);
    }

    int ITabDropTarget.UpdatePreview(PixelPoint screen) => UpdatePreview(screen);

    void ITabDropTarget.EndPreview() => EndPreview(seedArrival: false);

    PreviewCommit ITabDropTarget.CommitPreview()
    {
        // No valid preview index means the drop appends. For example, a strip with 3 items commits
        // at index 3.
        int commitIndex = _previewIndex < 0 ? (_owner.ItemsSource?.Count ?? 0) : _previewIndex;
        EndPreview(seedArrival: true);
        return new PreviewCommit(commitIndex);
    }

    /// <summary>
    /// Computes the block's insert position from a screen point and drives the gap and ghost.
    /// </summary>
    private int UpdatePreview(PixelPoint screen)
    {
        if (!_previewActive || _owner.ItemsSource is not { } itemsSource || _owner.StripPanel is not { } panel)
        {
            return NoPreviewHere();
        }
        int count = itemsSource.Count;
        ITabSlotGeometry geometry = panel;
        if (geometry.Count != count)
        {
            return NoPreviewHere();
        }

        _previewScreen = screen;
        double gapWidth = geometry.PreferredIncomingWidth(_previewCount);
        // Example: 2 incoming tabs with a gap width of 100 reserve a 200-wide block.
        double blockWidth = gapWidth * _previewCount;
        double stripX = _platform.Coordinates.ToLocal(panel, screen).X;
        double contentX = panel.ViewportToContent(stripX);
        double extent = RestingExtent(geometry, count);
        // Example: grab X 50 at content X 330 puts the block left at 280, which stays inside a
        // resting extent of 300. The index is then probed at 280 + 50 = 330, and the two flags
        // mark a block pinned at either end.
        double desiredBlockLeft = Math.Clamp(
            contentX - Math.Clamp(_previewGrab.X, 0, blockWidth), 0, extent);

        _previewIndex = geometry.InsertIndexAt(
            desiredBlockLeft + gapWidth / 2,
            desiredBlockLeft <= 0,
            desiredBlockLeft >= extent);
        // Opens the block-wide gap at the chosen index; the same index is what CommitPreview
        // returns.
        geometry.SetGap(_previewIndex, blockWidth);

        if (_previewGhost)
        {
            _owner.MoveGhost(desiredBlockLeft, gapWidth);
        }

        // Auto-scroll here uses the panel-local X from the screen mapping rather than PanelX.
        AutoScrollAtEdge(stripX);
        return _previewIndex;
    }

    private static double RestingExtent(ITabSlotGeometry geometry, int count)
    {
        double extent = 0;
        for (int i = 0; i < count; i++)
        {
            // Sums widths rather than taking the largest right edge, as TryCaptureLayout does.
            extent += geometry.SlotWidth(i);
        }
        return extent;
    }

    private int NoPreviewHere()
    {
        _previewIndex = -1;
        return -1;
    }

    private void EndPreview(bool seedArrival)
    {
        // The ghost is hidden even when no preview is active, so a stray ghost cannot remain.
        _owner.HideGhost();
        if (!_previewActive)
        {
            return;
        }
        _previewActive = false;
        _previewIndex = -1;
        _previewGhost = false;
        _previewCount = 1;
        _previewScreen = null;
        // seedArrival is true only on commit, when the cleared gap receives the arriving tab.
        SlotGeometry?.ClearDragVisuals(seedArrival);
    }

    // ---- Input helpers ---------------------------------------------------

    private static bool IsInsideInteractiveChild(Visual? source)
    {
        for (Visual? current = source; current != null; current = current.GetVisualParent())
        {
            // Stops at the nearest tab container: only a Button or TextBox inside the tab counts,
            // not one outside it.
            if (current is Button or TextBox)
            {
                return true;
            }
            if (current is ListBoxItem)
            {
                return false;
            }
        }
        return false;
    }

    /// <summary>The item container for a press source, or null when the source is not inside an item.</summary>
    private ListBoxItem? ResolveContainer(Visual? source)
    {
        for (Visual? current = source; current != null; current = current.GetVisualParent())
        {
            if (current is ListBoxItem item)
            {
                return item;
            }
            // Walking past the strip itself means the press did not land inside any item.
            if (ReferenceEquals(current, _strip))
            {
                return null;
            }
        }
        return null;
    }
}
