/*
 * Hosts the tabbed comparison UI in a window with custom chrome. It handles title-bar dragging and
 * double-click maximise, middle-click tab closing and the tab overflow flyout, and it turns a
 * KeyboardCommandRegistry into key bindings once a MainWindowViewModel becomes the DataContext. A
 * Win32 hook added in SourceInitialized makes the maximised window fill the monitor working area,
 * enforces a minimum size, and brackets each move or resize so the geometry is saved and start/end
 * events are logged. Saved geometry is applied before the window is shown; with none, the window
 * is maximised on the primary monitor. Closing hides the window, disposes every tab
 * asynchronously, then closes again.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Shell;
using Dragablz;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.Keyboard;
using Lornetec.CompareTool.MvvmWizard.Classes;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Ioc;
using Lornetec.CompareTool.CompareSelector;

using Window = System.Windows.Window;

namespace Lornetec.CompareTool.ComparisonDisplay;

public partial class MainWindow : Window, INotifyPropertyChanged
{
    /// <summary>
    /// Caps how many resize-end logs one window instance sends; the first-resize log only happens
    /// inside this cap, and move-end logs are not counted against it.
    /// </summary>
    private const int MaxResizeLogsPerSession = 30;
    /// <summary>
    /// Tolerance used by GetSnapZone, compared against window and working-area values that are both
    /// in DIPs.
    /// </summary>
    private const double SnapTolerancePixels = 6;
    /// <summary>
    /// Minimum window size in DIPs, turned into physical pixels with the DPI scale in
    /// WM_GETMINMAXINFO; at 150% scaling, 700 becomes 1050 and 400 becomes 600.
    /// </summary>
    private const int MinTrackWidthDip = 700;
    private const int MinTrackHeightDip = 400;

    /// <summary>
    /// Edge codes that WM_SIZING passes in wParam; GetResizeEdgeName maps them to names for
    /// logging.
    /// </summary>
    private const int WmszLeft = 1;
    private const int WmszRight = 2;
    private const int WmszTop = 3;
    private const int WmszTopLeft = 4;
    private const int WmszTopRight = 5;
    private const int WmszBottom = 6;
    private const int WmszBottomLeft = 7;
    private const int WmszBottomRight = 8;

    /// <summary>
    /// Read once in the constructor; it decides between forced maximise and restoring geometry, and
    /// it is reported in the initial shown log.
    /// </summary>
    private readonly bool _hasSavedGeometry;
    private readonly bool _fromDragTearOut;
    private readonly KeyboardCommandRegistry _keyboardRegistry;
    private bool _quitRequested;
    private bool _titleBarDragArmed;
    private bool _isDraggingOutOfMaximized;
    /// <summary>
    /// Set when the overflow popup closes because of a click on its toggle. Its default value lies
    /// far in the past, so the first toggle click is never swallowed.
    /// </summary>
    private DateTime _overflowToggleClickTimeUtc;
    /// <summary>
    /// Set by CloseFlyout so that the next Closed event is not taken as a click on the toggle.
    /// </summary>
    private bool _suppressOverflowClosedTracking;
    private readonly Guid _instanceId = Guid.NewGuid();
    /// <summary>
    /// Kept so that OnStateChanged can log both the old and the new state.
    /// </summary>
    private string _lastWindowState = "Normal";
    private bool _hasLoggedFirstResize;
    /// <summary>
    /// Started once the initial state has been logged; its elapsed time is reported with the first
    /// resize.
    /// </summary>
    private readonly Stopwatch _shownStopwatch = new Stopwatch();
    private bool _inSizeMove;
    /// <summary>
    /// Window bounds in DIPs captured at WM_ENTERSIZEMOVE and compared with the bounds at
    /// WM_EXITSIZEMOVE.
    /// </summary>
    private Rect _sizeMoveStartRect;
    private DateTime _sizeMoveStartTimeUtc;
    /// <summary>
    /// -1 means no WM_SIZING edge has been seen in the current move or resize; it is reset at every
    /// WM_ENTERSIZEMOVE.
    /// </summary>
    private int _resizeEdge = -1;
    private bool _resizeStartLogged;
    private int _resizeLogCount;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool GetWindowRect(IntPtr hWnd, out NativeRect rect);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int width, int height, uint flags);

    public MainWindow(KeyboardCommandRegistry keyboardRegistry, bool fromDragTearOut = false)
    {
        _keyboardRegistry = keyboardRegistry;
        _fromDragTearOut = fromDragTearOut;
        InitializeComponent();

        DataContextChanged += MainWindow_DataContextChanged;
        TabablzControl.SelectionChanged += OnSelectedTabChanged;
        SourceInitialized += MainWindow_SourceInitialized;

        // Once Dragablz takes over a tab drag, the title bar must no longer start a window drag.
        AddHandler(DragablzItem.DragStarted, new DragablzDragStartedEventHandler(OnDragStarted), true);

        // Windows torn out of a tab drag skip the forced maximise because they get a default size
        // in SourceInitialized.
        _hasSavedGeometry = WindowGeometryHelper.HasSavedMainWindowGeometry();
        if (!fromDragTearOut && !_hasSavedGeometry)
        {
            // Registered before MainWindow_Loaded, so the maximise runs before the initial state
            // is queued for logging.
            Loaded += ForceMaximiseOnPrimaryMonitor;
        }

        Loaded += MainWindow_Loaded;
    }

    /// <summary>
    /// Builds the key bindings once. The handler unsubscribes itself after the first
    /// MainWindowViewModel arrives, so later DataContext changes do not add duplicate bindings.
    /// </summary>
    private void MainWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel)
        {
            return;
        }

        DataContextChanged -= MainWindow_DataContextChanged;
        foreach (var (combination, command) in _keyboardRegistry.Commands)
        {
            var shouldHandle = command.ShouldHandle;
            // A command with a ShouldHandle predicate gets it as the CanExecute check, so its key
            // gesture is ignored while the predicate is false.
            var relayCommand = shouldHandle != null
                ? new RelayCommand(command.Action, shouldHandle)
                : new RelayCommand(command.Action);
            InputBindings.Add(new KeyBinding(relayCommand, combination.ToKeyGesture()));
        }
    }

    public ContentPresenter ContentHostElement => ContentHost;

    public bool IsWindowNormal => WindowState == WindowState.Normal;

    public bool IsWindowMaximized => WindowState == WindowState.Maximized;

    /// <summary>
    /// Raises change notifications for the two computed state properties so bindings on them
    /// refresh. It saves geometry on every state change and tells hosted frames the window moved at
    /// Background priority, after the layout of the new state has run.
    /// </summary>
    protected override void OnStateChanged(EventArgs e)
    {
        base.OnStateChanged(e);
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsWindowNormal)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsWindowMaximized)));

        var previousState = _lastWindowState;
        var newState = WindowState.ToString();
        _lastWindowState = newState;
        WindowGeometryHelper.SaveMainWindowGeometry(this);
        Dispatcher.BeginInvoke(new Action(NotifyHostedFramesMoved), DispatcherPriority.Background);
        Log(LoggingDtoBuilder.BuildForWindowStateChanged(LogSource, previousState, newState, "Unknown"));
    }

    /// <summary>
    /// Runs in two passes. The first cancels the close, hides, awaits tab disposal and calls Close
    /// again; that second call finds _quitRequested set and lets the close go ahead. Geometry is
    /// saved in both passes.
    /// </summary>
    protected override async void OnClosing(CancelEventArgs e)
    {
        WindowGeometryHelper.SaveMainWindowGeometry(this);
        if (_quitRequested)
        {
            base.OnClosing(e);
            return;
        }

        // Hide straight away, then close for real once every tab has been disposed.
        e.Cancel = true;
        Hide();

        try
        {
            await ViewModel.DisposeAllTabsAsync();
        }
        catch (Exception)
        {
            // Ignored
        }

        _quitRequested = true;
        Close();
    }

    /// <summary>
    /// Points the global wizard view resolver at the selected tab's own scope when that tab hosts a
    /// CompareWizard, so wizard views resolve from it. Any other tab, or no selection, falls back
    /// to the root IoC container.
    /// </summary>
    private void OnSelectedTabChanged(object sender, SelectionChangedEventArgs a)
    {
        if (DataContext is MainWindowViewModel vm && vm.SelectedTab is { Scope: not null } selectedTab &&
            selectedTab.Content is CompareWizard)
        {
            WizardSettings.Instance.ViewResolver = selectedTab.Scope.Get;
        }
        else
        {
            WizardSettings.Instance.ViewResolver = IocContainer.Instance.Get;
        }
    }

    /// <summary>
    /// Triggers at the lowest level of the mouse down and dictates when the Drag
    /// is allowed by setting _titleBarDragArmed to true. This is because the drag event can trigger
    /// also when you button up on the window on any control.
    /// </summary>
    private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs a)
    {
        if (a.ClickCount == 2)
        {
            // Double-click toggles like the OS title bar: maximized -> normal, normal -> maximized.
            switch (WindowState)
            {
                case WindowState.Normal:
                    WindowState = WindowState.Maximized;
                    break;
                case WindowState.Maximized:
                    RestoreToSavedSize();
                    break;
            }
        }
        else
        {
            _titleBarDragArmed = true;
        }
    }

    /// <summary>
    /// Used by double-click and by the maximise/restore command instead of a plain restore, so the
    /// window returns to the saved size rather than to the size it had before maximising.
    /// </summary>
    private void RestoreToSavedSize()
    {
        // Read the saved size first: leaving the maximised state saves the current geometry
        // and would overwrite it.
        var (width, height) = WindowGeometryHelper.ReadSavedMainWindowSize();
        WindowState = WindowState.Normal;
        WindowGeometryHelper.ApplyMainWindowSize(this, (width, height));
    }

    private void OnMinimizeExecuted(object sender, ExecutedRoutedEventArgs a)
    {
        SystemCommands.MinimizeWindow(this);
    }

    private void OnMaximizeOrRestoreExecuted(object sender, ExecutedRoutedEventArgs a)
    {
        if (WindowState == WindowState.Normal)
        {
            SystemCommands.MaximizeWindow(this);
        }
        else
        {
            RestoreToSavedSize();
        }
    }

    private void OnCommandCanExecute(object sender, CanExecuteRoutedEventArgs a)
    {
        a.CanExecute = true;
    }

    private void OnCloseExecuted(object sender, ExecutedRoutedEventArgs a)
    {
        SystemCommands.CloseWindow(this);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private MainWindowViewModel ViewModel => (MainWindowViewModel)DataContext;

    /// <summary>
    /// Starts a window drag only if the left button went down on the title bar (armed) and is still
    /// held. A drag is dropped when the mouse is captured by a tab, thumb or button, so pressing
    /// those controls does not move the window.
    /// </summary>
    private void TitleBar_MouseMove(object sender, MouseEventArgs a)
    {
        if (!_titleBarDragArmed)
        {
            return;
        }

        if (a.LeftButton != MouseButtonState.Pressed || IsMouseCapturedByTabOrButton())
        {
            _titleBarDragArmed = false;
            return;
        }

        // Worked example: working area at 0,0 sized 1920x1040, cursor at 1000,10 in the window.
        // This gives Left 300, Top 3 and size 1344x728, and 300 + 0.7*1000 = 1000, so the cursor
        // keeps the same proportional spot on the smaller window.
        if (WindowState == WindowState.Maximized)
        {
            // Dragging out of the maximised state: shrink the window around the cursor before moving it.
            var (left, top, workingWidth, workingHeight) = WindowGeometryHelper.GetMonitorWorkingAreaInDiu(this);
            var workingPoint = a.GetPosition(this);
            WindowState = WindowState.Normal;
            Left = left + 0.3 * workingPoint.X;
            Top = top + 0.3 * workingPoint.Y;
            Width = 0.7 * workingWidth;
            Height = 0.7 * workingHeight;
            // While this flag is set, WM_EXITSIZEMOVE skips saving geometry. It is cleared in
            // finally once DragMove returns, even if DragMove throws.
            _isDraggingOutOfMaximized = true;
        }

        try
        {
            DragMove();
        }
        finally
        {
            _isDraggingOutOfMaximized = false;
        }
    }

    private void TitleBar_MouseLeave(object sender, MouseEventArgs a)
    {
        _titleBarDragArmed = false;
    }

    private void TitleBar_MouseLeftButtonUp(object sender, MouseEventArgs a)
    {
        _titleBarDragArmed = false;
    }

    private void OnDragStarted(object sender, DragablzDragStartedEventArgs a)
    {
        _titleBarDragArmed = false;
    }

    private static bool IsMouseCapturedByTabOrButton()
    {
        // Mouse.Captured is null when nothing holds capture; HasAncestorOfType then returns false
        // for every type, so the drag continues.
        return IsTabOrButton(Mouse.Captured as DependencyObject);
    }

    private static bool IsTabOrButton(DependencyObject node)
    {
        return HasAncestorOfType<TabablzControl>(node)
               || HasAncestorOfType<DragablzItem>(node)
               || HasAncestorOfType<Thumb>(node)
               || HasAncestorOfType<Button>(node);
    }

    /// <summary>
    /// Walks the visual tree from the node up to the root, including the node itself; a null start
    /// returns false.
    /// </summary>
    private static bool HasAncestorOfType<T>(DependencyObject node) where T : DependencyObject
    {
        while (node is not null)
        {
            if (node is T) return true;
            node = VisualTreeHelper.GetParent(node);
        }

        return false;
    }

    /// <summary>
    /// A Closed event caused by CloseFlyout is consumed here and clears the flag. Otherwise the
    /// cursor is tested against the toggle's bounds, inclusive at every edge, to see whether the
    /// click that closed the popup landed on the toggle.
    /// </summary>
    private void TabOverflowPopup_Closed(object sender, EventArgs a)
    {
        if (_suppressOverflowClosedTracking)
        {
            // The flyout was closed from code, not by a click
            _suppressOverflowClosedTracking = false;
            return;
        }

        // The popup closes itself on any click away, so a click on the toggle must be noticed here
        // or the toggle would reopen the flyout straight away
        var pos = Mouse.GetPosition(TabOverflowToggle);
        if (pos.X >= 0 && pos.Y >= 0 && pos.X <= TabOverflowToggle.ActualWidth && pos.Y <= TabOverflowToggle.ActualHeight)
        {
            _overflowToggleClickTimeUtc = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Closes the flyout from code without the close being taken for a click on the toggle
    /// </summary>
    private void CloseFlyout()
    {
        _suppressOverflowClosedTracking = true;
        TabOverflowToggle.IsChecked = false;
    }

    /// <summary>
    /// Swallows a press on the toggle that comes within 250 ms of the popup closing because of that
    /// same press, so the toggle stays unchecked instead of reopening the flyout.
    /// </summary>
    private void TabOverflowToggle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs a)
    {
        if ((DateTime.UtcNow - _overflowToggleClickTimeUtc).TotalMilliseconds < 250)
        {
            a.Handled = true;
        }
    }

    private void OverflowCloseButton_Click(object sender, RoutedEventArgs a)
    {
        // Close the flyout when the close button is clicked
        CloseFlyout();
    }

    /// <summary>
    /// On middle-click, climbs from the element under the cursor to the first DragablzItem whose
    /// data is a TabItemModel and closes that tab. Non-visual nodes such as text elements are
    /// climbed through the logical tree, because VisualTreeHelper accepts only visuals.
    /// </summary>
    private void TabablzControl_PreviewMouseDown(object a, MouseButtonEventArgs b)
    {
        if (b.ChangedButton != MouseButton.Middle)
        {
            return;
        }

        var node = b.OriginalSource as DependencyObject;
        while (node is not null)
        {
            if (node is DragablzItem item && item.DataContext is TabItemModel tab)
            {
                (DataContext as MainWindowViewModel)?.CloseTabCommand.Execute(tab);
                b.Handled = true;
                break;
            }

            node = node is Visual ? VisualTreeHelper.GetParent(node) : LogicalTreeHelper.GetParent(node);
        }
    }

    private void TabScrollLeftButton_Click(object sender, RoutedEventArgs a)
    {
        AdaptiveTabStrip.ScrollTabs(TabablzControl, -1);
    }

    private void TabScrollRightButton_Click(object sender, RoutedEventArgs a)
    {
        AdaptiveTabStrip.ScrollTabs(TabablzControl, 1);
    }

    private void TabOverflowToggle_IsVisibleChanged(object a, DependencyPropertyChangedEventArgs b)
    {
        // NewValue holds the new IsVisible value as a boxed bool.
        var ee = b.NewValue;
        // Close the flyout when the toggle gets hidden
        if (ee is bool visibility && !visibility)
        {
            CloseFlyout();
        }
    }

    /// <summary>
    /// Runs only on first use (no saved geometry and not a tear-out). It places the window over the
    /// primary monitor's working area in physical pixels, so the later maximise takes place on that
    /// monitor.
    /// </summary>
    private void ForceMaximiseOnPrimaryMonitor(object sender, EventArgs e)
    {
        WindowState = WindowState.Normal;
        var targetRect = System.Windows.Forms.Screen.PrimaryScreen.AssertNotNull().WorkingArea;
        SetWindowPos(new WindowInteropHelper(this).Handle, IntPtr.Zero, targetRect.X, targetRect.Y, targetRect.Width, targetRect.Height, 0);
        // The maximise is queued so that it runs after the Loaded pass has finished.
        Dispatcher.BeginInvoke(new Action(() => WindowState = WindowState.Maximized));
    }

    /// <summary>
    /// The hook is added here because the HwndSource exists only from SourceInitialized on.
    /// Torn-out windows take the default size and ignore any saved geometry.
    /// </summary>
    private void MainWindow_SourceInitialized(object sender, EventArgs a)
    {
        // Attach a hook to intercept the WindowMessage. The hook will modify Maximized properties to adjust for screen size
        var src = (HwndSource)PresentationSource.FromVisual(this);
        src.AddHook(WindowProc);

        if (_fromDragTearOut)
        {
            WindowGeometryHelper.ApplyDefaultSize(this);
            return;
        }

        // Apply the saved geometry before the window is shown.
        if (_hasSavedGeometry)
        {
            WindowGeometryHelper.ApplyMainWindowGeometry(this);
        }
    }

    private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        // Make the maximised window fill the monitor's working area and enforce a minimum size.
        const int WM_GETMINMAXINFO = 0x0024;

        // WM_SIZING reports which edge is being dragged. WM_ENTERSIZEMOVE and WM_EXITSIZEMOVE
        // bracket a move or resize of the window.
        const int WM_SIZING = 0x0214;
        const int WM_ENTERSIZEMOVE = 0x0231;
        const int WM_EXITSIZEMOVE = 0x0232;

        // Marks the message handled and writes back a MINMAXINFO. The maximised position is the
        // offset of the working area from the monitor bounds and the maximised size is the working
        // area, both in physical pixels, so a maximised window leaves the taskbar uncovered.
        if (msg == WM_GETMINMAXINFO)
        {
            handled = true;
            var screen = System.Windows.Forms.Screen.FromHandle(hwnd);
            var screenPixelSize = screen.Bounds;
            var screenWorkingAreaPixelSize = screen.WorkingArea;

            // Maximized size should use the monitor's work area.
            var dpiInfo = VisualTreeHelper.GetDpi(this);
            var mmi = Marshal.PtrToStructure<MinMaxInfo>(lParam); // Marshal the data from the message to the managed structure
            mmi.ptMaxPosition.x = screenWorkingAreaPixelSize.Left - screenPixelSize.Left;
            mmi.ptMaxPosition.y = screenWorkingAreaPixelSize.Top - screenPixelSize.Top;
            mmi.ptMaxSize.x = screenWorkingAreaPixelSize.Right - screenWorkingAreaPixelSize.Left;
            mmi.ptMaxSize.y = screenWorkingAreaPixelSize.Bottom - screenWorkingAreaPixelSize.Top;
            mmi.ptMinTrackSize.x = (int)(MinTrackWidthDip * dpiInfo.DpiScaleX); // Min width
            mmi.ptMinTrackSize.y = (int)(MinTrackHeightDip * dpiInfo.DpiScaleY); // Min height
            // The final argument frees fields of the old block before copying; MinMaxInfo has only
            // int fields, so nothing is freed.
            Marshal.StructureToPtr(mmi, lParam, true); // Marshal the updated structure back to the IntPtr
            return IntPtr.Zero;
        }

        switch (msg)
        {
            case WM_ENTERSIZEMOVE:
                _inSizeMove = true;
                _resizeStartLogged = false;
                _resizeEdge = -1;
                _sizeMoveStartTimeUtc = DateTime.UtcNow;
                _sizeMoveStartRect = new Rect(Left, Top, ActualWidth, ActualHeight);
                break;
            case WM_SIZING:
                // Only the first WM_SIZING of a resize sets the edge, and only its first log is
                // sent, so later WM_SIZING messages during the same drag change nothing.
                if (_resizeEdge == -1)
                {
                    _resizeEdge = wParam.ToInt32();
                }

                if (!_resizeStartLogged)
                {
                    _resizeStartLogged = true;
                    Log(LoggingDtoBuilder.BuildForWindowResizeStart(LogSource, GetResizeEdgeName(_resizeEdge), _sizeMoveStartRect.Width, _sizeMoveStartRect.Height));
                }
                break;
            case WM_EXITSIZEMOVE:
                // With no matching WM_ENTERSIZEMOVE nothing is logged, but the geometry is still
                // saved below.
                if (_inSizeMove)
                {
                    _inSizeMove = false;
                    var endRect = new Rect(Left, Top, ActualWidth, ActualHeight);
                    var duration = (DateTime.UtcNow - _sizeMoveStartTimeUtc).TotalMilliseconds;
                    // Changes of 0.5 DIP or less count as unchanged, so a pure move does not log a
                    // resize and a pure resize from the right or bottom edge does not log a move.
                    var sizeChanged = Math.Abs(endRect.Width - _sizeMoveStartRect.Width) > 0.5 || Math.Abs(endRect.Height - _sizeMoveStartRect.Height) > 0.5;
                    var positionChanged = Math.Abs(endRect.X - _sizeMoveStartRect.X) > 0.5 || Math.Abs(endRect.Y - _sizeMoveStartRect.Y) > 0.5;
                    // Worked example for the check below: a minimum of 700 plus 1 gives a
                    // threshold of 701, so a width of 700.6 is reported as minimum size.
                    var snapZone = GetSnapZone(endRect);
                    // IsMinSize is true when either axis is at its MinTrackSize.
                    var isMinSize = endRect.Width <= MinTrackWidthDip + 1 || endRect.Height <= MinTrackHeightDip + 1;
                    if (sizeChanged && _resizeLogCount < MaxResizeLogsPerSession)
                    {
                        _resizeLogCount++;
                        var isMonitorAware = SpansMultipleMonitors();
                        Log(LoggingDtoBuilder.BuildForWindowResizeEnd(LogSource, endRect.Width, endRect.Height, duration, isMinSize, isMonitorAware, snapZone));
                        if (!_hasLoggedFirstResize)
                        {
                            _hasLoggedFirstResize = true;
                            Log(LoggingDtoBuilder.BuildForWindowFirstResize(LogSource, _shownStopwatch.Elapsed.TotalMilliseconds, endRect.Width, endRect.Height));
                        }
                    }
                    if (positionChanged)
                    {
                        Log(LoggingDtoBuilder.BuildForWindowMoveEnd(LogSource, endRect.X, endRect.Y, snapZone));
                    }
                }
                // Persist the geometry as soon as a move or resize ends, except while the window
                // is being dragged out of the maximised state.
                if (!_isDraggingOutOfMaximized)
                {
                    WindowGeometryHelper.SaveMainWindowGeometry(this);
                }
                break;
        }

        return IntPtr.Zero;
    }

    private static string GetResizeEdgeName(int syscommandCode)
    {
        return syscommandCode switch
        {
            WmszLeft => "Left",
            WmszRight => "Right",
            WmszTop => "Top",
            WmszBottom => "Bottom",
            WmszTopLeft => "TopLeft",
            WmszTopRight => "TopRight",
            WmszBottomLeft => "BottomLeft",
            WmszBottomRight => "BottomRight",
            _ => "Unknown",
        };
    }

    /// <summary>
    /// Tags each log with "MainWindow#" and the first 6 hex digits of this window's GUID ("N" has
    /// no hyphens), so events from several windows can be told apart.
    /// </summary>
    private string LogSource => "MainWindow#" + _instanceId.ToString("N", CultureInfo.InvariantCulture).Substring(0, 6);

    /// <summary>
    /// Classifies the rectangle against the current monitor's working area. Tests run in order, so
    /// a full-height, half-width window on the left is LeftHalf before any quadrant test. Example:
    /// working area 0,0 1920x1040 and rect 0,0 960x1040 give LeftHalf; rect 960,520 960x520 gives
    /// BottomRightQuadrant.
    /// </summary>
    private string GetSnapZone(Rect rect)
    {
        var (workLeftDip, workTopDip, workWidthDip, workHeightDip) = WindowGeometryHelper.GetMonitorWorkingAreaInDiu(this);
        var workRight = workLeftDip + workWidthDip;
        var workBottom = workTopDip + workHeightDip;

        var atLeft = IsNear(rect.Left, workLeftDip, SnapTolerancePixels);
        var atTop = IsNear(rect.Top, workTopDip, SnapTolerancePixels);
        var atRight = IsNear(rect.Right, workRight, SnapTolerancePixels);
        var atBottom = IsNear(rect.Bottom, workBottom, SnapTolerancePixels);

        // A window touching every edge of the working area counts as maximised.
        if (atLeft && atTop && atRight && atBottom)
        {
            return "MaximizedLike";
        }

        // Partial snap: align one axis, then check if the other axis spans the matching half.
        if (atLeft && atTop && atBottom && IsNear(rect.Width, workWidthDip / 2, SnapTolerancePixels))
        {
            return "LeftHalf";
        }
        if (atRight && atTop && atBottom && IsNear(rect.Width, workWidthDip / 2, SnapTolerancePixels))
        {
            return "RightHalf";
        }
        if (atLeft && atTop && IsNear(rect.Width, workWidthDip / 2, SnapTolerancePixels) && IsNear(rect.Height, workHeightDip / 2, SnapTolerancePixels))
        {
            return "TopLeftQuadrant";
        }
        if (atRight && atTop && IsNear(rect.Width, workWidthDip / 2, SnapTolerancePixels) && IsNear(rect.Height, workHeightDip / 2, SnapTolerancePixels))
        {
            return "TopRightQuadrant";
        }
        if (atLeft && atBottom && IsNear(rect.Width, workWidthDip / 2, SnapTolerancePixels) && IsNear(rect.Height, workHeightDip / 2, SnapTolerancePixels))
        {
            return "BottomLeftQuadrant";
        }
        if (atRight && atBottom && IsNear(rect.Width, workWidthDip / 2, SnapTolerancePixels) && IsNear(rect.Height, workHeightDip / 2, SnapTolerancePixels))
        {
            return "BottomRightQuadrant";
        }

        return "None";
    }

    /// <summary>
    /// Inclusive on both sides: with tol 6, values exactly 6 apart still count as near.
    /// </summary>
    internal static bool IsNear(double a, double b, double tol)
    {
        return Math.Abs(a - b) <= tol;
    }

    /// <summary>
    /// Window and screen bounds from GetWindowRect and Screen are both in physical pixels, so no
    /// DPI conversion is needed. If GetWindowRect fails, the result is false.
    /// </summary>
    private bool SpansMultipleMonitors()
    {
        var hwnd = new WindowInteropHelper(this).Handle;
        if (!GetWindowRect(hwnd, out var rect))
        {
            return false;
        }

        // RECT holds edges, while Rectangle needs width and height, so they are derived by
        // subtraction.
        var windowBounds = new System.Drawing.Rectangle(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
        var screens = System.Windows.Forms.Screen.AllScreens;
        return screens.Count(s => s.Bounds.IntersectsWith(windowBounds)) > 1;
    }

    private void MainWindow_Loaded(object a, RoutedEventArgs b)
    {
        // Wait for the UI to settle before sampling system state so that
        // window positioning and DPI are final.
        Dispatcher.BeginInvoke(LogInitialWindowState, DispatcherPriority.ApplicationIdle);
    }

    /// <summary>
    /// Starts the first-resize stopwatch and resyncs _lastWindowState with the window's state after
    /// the Loaded handlers have run, so the first state-change log reports the right previous
    /// state.
    /// </summary>
    private void LogInitialWindowState()
    {
        _shownStopwatch.Start();
        _lastWindowState = WindowState.ToString();
        Log(LoggingDtoBuilder.BuildForWindowShownInitial(LogSource, ActualWidth, ActualHeight, _hasSavedGeometry));
        var env = GetEnvironment();
        Log(LoggingDtoBuilder.BuildForWindowEnvironment(LogSource, env.ScreenCount, env.PrimaryScreenIndex, env.CurrentScreenIndex, env.WorkingWidth, env.WorkingHeight, env.BoundsWidth, env.BoundsHeight, env.DpiScaleX, env.DpiScaleY, env.Dpi));
    }

    /// <summary>
    /// primaryIndex is -1 when no screen is marked primary. Dpi is the X scale as a rounded
    /// percentage, so 1.5 becomes 150 and 1.25 becomes 125.
    /// </summary>
    private (int ScreenCount, int PrimaryScreenIndex, int CurrentScreenIndex, int WorkingWidth, int WorkingHeight, int BoundsWidth, int BoundsHeight, double DpiScaleX, double DpiScaleY, int Dpi) GetEnvironment()
    {
        var screens = System.Windows.Forms.Screen.AllScreens;
        var screenCount = screens.Length;
        var primaryIndex = Array.FindIndex(screens, s => s.Primary);
        var current = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
        var currentIndex = Array.IndexOf(screens, current);
        var working = current.WorkingArea;
        var bounds = current.Bounds;
        var dpi = VisualTreeHelper.GetDpi(this);
        var dpiScaleX = dpi.DpiScaleX;
        var dpiScaleY = dpi.DpiScaleY;
        var dpiInt = (int)Math.Round(100 * dpiScaleX);
        return (screenCount, primaryIndex, currentIndex, working.Width, working.Height, bounds.Width, bounds.Height, dpiScaleX, dpiScaleY, dpiInt);
    }

    private void NotifyHostedFramesMoved()
    {
        (DataContext as MainWindowViewModel)?.NotifyHostedFramesMoved();
    }

    private static void Log(LoggingDto a)
    {
        TrackInsightsPubSub.Instance.TrackCustomRequest(a);
    }

    /// <summary>
    /// Matches the Win32 POINT layout: two 32-bit ints.
    /// </summary>
    private struct NativePoint
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// Matches the Win32 RECT layout that GetWindowRect fills: edges, not a width and height.
    /// </summary>
    private struct NativeRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// Field order matches Win32 MINMAXINFO and must not change, because PtrToStructure and
    /// StructureToPtr copy the fields by position.
    /// </summary>
    private struct MinMaxInfo
    {
        public NativePoint ptReserved;
        public NativePoint ptMaxSize;
        public NativePoint ptMaxPosition;
        public NativePoint ptMinTrackSize;
        public NativePoint ptMaxTrackSize;
    }
}
