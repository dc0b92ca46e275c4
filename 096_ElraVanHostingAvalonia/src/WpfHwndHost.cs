using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Avalonia.Controls;
using Avalonia.Platform;
using Lornetec.Utilities.NetFramework.Windows;
using Forms = System.Windows.Forms;
using Keys = System.Windows.Forms.Keys;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MediaColor = System.Windows.Media.Color;
using Size = System.Drawing.Size;
using TraversalRequest = System.Windows.Input.TraversalRequest;

namespace ElraVan.Hosting.Avalonia;

/// <summary>
/// Hosts an arbitrary WPF element in an Avalonia window as a child HWND.
/// </summary>
public sealed class WpfHwndHost :
    NativeControlHost,
    INativeContentHost,
    IDisposable
{
    private static Forms.Form _parkingWindow;

    private readonly string _tag;
    private readonly Action<string> _log;
    private readonly Action<string, Exception> _logError;
    private readonly Func<Keys, bool, bool, bool, bool> _onUnhandledKey;
    private readonly Action<Keys> _onKeyUp;
    private readonly Action _onIslandCreated;
    private readonly MediaColor? _surface;
    private nint _holderBrush;
    private HwndSource _source;
    private bool _keyHooked;
    private bool _rendered;
    private Action _awaitingFirstFrame;
    private bool _detached;

    /// <summary>Whether the island is currently parked away rather than attached under an Avalonia host.</summary>
    public bool IsParked { get; private set; } = true;

    /// <summary>
    /// The size the island is created at.
    /// </summary>
    public Size InitialSize { get; set; } = new(1, 1);

    /// <summary>Creates an island for an existing WPF element.</summary>
    /// <param name="tag">Diagnostic label prefixed onto every log line.</param>
    /// <param name="element">The pre-built WPF element to host.</param>
    /// <param name="log">Logs advisory diagnostic breadcrumbs; defaults to silent.</param>
    /// <param name="logError">Records exceptions with an owning sink; defaults to the advisory sink.</param>
    /// <param name="onUnhandledKey">
    /// Offered every non-repeated <see cref="UIElement.KeyDown"/> the island's own
    /// tree did not handle, with its Control, Alt and Shift state. Returns whether
    /// the owning window claimed the key; claimed keys are marked handled.
    /// </param>
    /// <param name="onIslandCreated">
    /// Invoked once, synchronously, inside <see cref="CreateNativeControlCore"/>
    /// right after the island HWND has been created.
    /// </param>
    /// <param name="surface">
    /// Solid colour painted behind the island and used to clear it until its
    /// content renders.
    /// </param>
    /// <param name="onKeyUp">
    /// Offered every released key, for the window that owns the keyboard.
    /// </param>
    public WpfHwndHost(
        string tag,
        FrameworkElement element,
        Action<string> log = null,
        Action<string, Exception> logError = null,
        Func<Keys, bool, bool, bool, bool> onUnhandledKey = null,
        Action onIslandCreated = null,
        MediaColor? surface = null,
        Action<Keys> onKeyUp = null)
    {
        _tag = tag;
        _log = log;
        _logError = logError;
        Element = element;
        _onUnhandledKey = onUnhandledKey;
        _onKeyUp = onKeyUp;
        _onIslandCreated = onIslandCreated;
        _surface = surface;
    }

    public FrameworkElement Element { get; }

    /// <summary>The island’s Win32 window handle, or <see cref="nint.Zero"/> before it exists.</summary>
    public nint Hwnd => _source?.Handle ?? nint.Zero;

    /// <summary>
    /// The island's Win32 handle exposed for diagnostic reporting.
    /// </summary>
    public nint DiagnosticHwnd => Hwnd;

    /// <summary>
    /// The island's WPF visual tree root; null until the source exists.
    /// </summary>
    public Visual IslandRoot => _source?.RootVisual;

    /// <summary>
    /// Parks the island onto the hidden tool window.
    /// Thread: any; no pump (synchronous).
    /// </summary>
    public void Park()
    {
        // A pending first-frame wait is dropped on every park, even a redundant one, so a callback
        // queued before parking never fires after a later re-attach.
        _awaitingFirstFrame = null;

        if (_source is null || IsParked)
        {
            Log($"[{_tag}] island Park: already parked");
            return;
        }

        // Set before SetParent so the island counts as parked even if reparenting fails;
        // CreateNativeControlCore is what clears it again.
        IsParked = true;
        nint parkingHwnd = ParkingHwnd(_log);

        if (Win32.TrySetParent(_source.Handle, parkingHwnd, out int error))
        {
            Log($"[{_tag}] island parked onto {Win32Windows.DescribeWindow(parkingHwnd)} "
                + $"island={Win32Windows.DescribeWindow(_source.Handle)}");
        }
        else
        {
            LogError($"[{_tag}] island park: SetParent failed err={error} "
                     + $"child={Win32Windows.DescribeWindow(_source.Handle)} "
                     + $"parent={Win32Windows.DescribeWindow(parkingHwnd)}",
                     new Win32Exception(error));
        }
    }

    /// <summary>
    /// Invalidates the island so it repaints; logs and returns when not visible.
    /// Thread: UI; no pump (synchronous).
    /// </summary>
    public void Repaint()
    {
        nint hwnd = Hwnd;

        if (hwnd == nint.Zero || IsParked)
        {
            return;
        }

        if (!Win32.IsWindowVisible(hwnd))
        {
            Log($"[{_tag}] island repaint skipped: not visible");
            return;
        }

        if (Win32.RedrawWindow(hwnd, nint.Zero, nint.Zero,
                Win32.RdwInvalidate))
        {
            Log($"[{_tag}] island repaint requested hwnd={Win32Windows.DescribeWindow(hwnd)}");
        }
        else
        {
            LogError($"[{_tag}] island repaint: RedrawWindow failed island={Win32Windows.DescribeWindow(hwnd)}",
                     new InvalidOperationException("RedrawWindow returned false"));
        }
    }

    /// <summary>
    /// Drops the island's holder window to the bottom of the z-order.
    /// Thread: UI; no pump (synchronous).
    /// </summary>
    public bool SendToBack()
    {
        nint hwnd = Hwnd;

        if (hwnd == nint.Zero || IsParked)
        {
            return false;
        }

        // The z-order of the direct parent, the Avalonia holder window, is changed, not that of
        // the island itself.
        nint holder = Win32.GetAncestor(hwnd, Win32.GaParent);

        if (Win32.SetWindowPos(holder, Win32.HwndBottom, 0, 0, 0, 0,
                Win32.SwpNoSize | Win32.SwpNoMove | Win32.SwpNoActivate))
        {
            Log($"[{_tag}] island holder sent to back holder={Win32Windows.DescribeWindow(holder)}");
            return true;
        }

        int error = Marshal.GetLastWin32Error();
        LogError($"[{_tag}] island holder to back: SetWindowPos failed err={error} "
                 + $"holder={Win32Windows.DescribeWindow(holder)}",
                 new Win32Exception(error));
        return false;
    }

    /// <summary>
    /// Reports the island's WPF DPI and owning window DPI.
    /// Thread: UI.
    /// </summary>
    public string DescribeDpi()
    {
        string islandDpi = IslandRoot is { } root
            ? VisualTreeHelper.GetDpi(root).PixelsPerInchX
                .ToString("0", CultureInfo.InvariantCulture)
            : "none";
        nint hwnd = Hwnd;
        // 0 stands for no island; the DPI is read from the top-level window, not the immediate
        // parent.
        uint holderDpi = hwnd == nint.Zero
            ? 0u
            : Win32Windows.DpiForWindow(Win32.GetAncestor(hwnd, Win32.GaRoot));
        return $"islandDpi={islandDpi} windowDpi={holderDpi}";
    }

    /// <summary>
    /// Records the size the island will be created at, while it does not exist yet.
    /// </summary>
    public bool TryApplyInitialSize(Size size)
    {
        // Once the island exists its size comes from layout, and a detached host never creates
        // one, so either case refuses the size.
        if (_source is not null || _detached)
        {
            return false;
        }

        InitialSize = size;
        return true;
    }

    /// <summary>
    /// Requests one invocation after WPF renders the island.
    /// Thread: UI.
    /// </summary>
    public bool NotifyWhenRendered(Action onRendered)
    {
        ArgumentNullException.ThrowIfNull(onRendered);

        HwndSource source = _source;

        if (source is null || IsParked)
        {
            return false;
        }

        // Until ContentRendered has fired there is no frame to wait for, so the callback joins the
        // first-frame list instead of the per-frame path.
        if (!_rendered)
        {
            _awaitingFirstFrame += onRendered;
            Log($"[{_tag}] island awaiting its first frame");
            return true;
        }

        // Force an update now, then wait for CompositionTarget to report the
        // next frame and run the callback at Loaded priority after it.
        Win32.RedrawWindow(source.Handle, nint.Zero, nint.Zero,
            Win32.RdwUpdateNow);

        // Assigned in two steps so the lambda can refer to itself and unsubscribe after one frame.
        EventHandler nextFrame = null;

        nextFrame = (_, _) =>
        {
            // Rendering is static and fires every frame; without removing the handler, onRendered
            // would run once per frame for as long as the process lives.
            CompositionTarget.Rendering -= nextFrame;
            source.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Loaded,
                onRendered);
        };
        CompositionTarget.Rendering += nextFrame;
        Log($"[{_tag}] island awaiting its next frame");
        return true;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        GC.SuppressFinalize(this);
        Detach();
    }

    /// <summary>Detaches the island content from its owning window and releases the island.</summary>
    public void Detach()
    {
        // Parks first so the HWND sits under the hidden window while its source is torn down,
        // rather than under a live Avalonia parent.
        Park();
        UnhookKeys();
        // Set before the null check so a host detached before its island exists can no longer
        // record an initial size or create one.
        _detached = true;

        if (_source is null)
        {
            return;
        }

        HwndSource source = _source;
        // Cleared before disposal so Hwnd, IslandRoot and the other members see no island even if
        // disposal throws.
        _source = null;

        try
        {
            if (source.RootVisual is AdornerDecorator decorator)
            {
                // Unhooks the element from the decorator so the same element can be given a new
                // parent afterwards.
                decorator.Child = null;
            }

            source.RootVisual = null;
            source.Dispose();
            Log($"[{_tag}] island disposed");
        }
        catch (Exception ex)
        {
            LogError($"[{_tag}] island dispose threw", ex);
        }
    }

    /// <summary>
    /// Hands keyboard focus to the island's WPF content: focuses the island's
    /// HWND, then moves WPF focus to the first focusable element inside it,
    /// since the Win32 <c>SetFocus</c> alone does not place focus within the
    /// WPF tree.
    /// </summary>
    public void FocusContent()
    {
        if (_source is null)
        {
            Log($"[{_tag}] island focus: no island");
            return;
        }

        Win32.SetFocus(_source.Handle);

        bool moved = Element.MoveFocus(
            new TraversalRequest(System.Windows.Input.FocusNavigationDirection.First));

        Log($"[{_tag}] island focus: hwnd={Win32Windows.DescribeWindow(_source.Handle)} "
            + $"moveFocus={moved}");
    }

    protected override IPlatformHandle CreateNativeControlCore(IPlatformHandle parent)
    {
        ArgumentNullException.ThrowIfNull(parent);
        Log($"[{_tag}] island CreateNativeControlCore parent={Win32Windows.DescribeWindow(parent.Handle)}");

        if (_detached)
        {
            throw new InvalidOperationException(
                $"{_tag}: island released; it cannot be re-attached");
        }

        // A live source is only reparented, which keeps its visual tree, focus state and rendered
        // flag across attach and park cycles.
        HwndSource source = _source is null
            ? CreateIsland(parent.Handle)
            : ReAttachIsland(_source, parent.Handle);

        PaintHolderSurface(parent.Handle);
        // Cleared only after the island sits under the new parent, so Repaint, SendToBack and
        // NotifyWhenRendered act only once it is attached.
        IsParked = false;
        return new PlatformHandle(source.Handle, "HWND");
    }

    protected override void DestroyNativeControlCore(IPlatformHandle control)
    {
        ArgumentNullException.ThrowIfNull(control);
        Log($"[{_tag}] island DestroyNativeControlCore control={Win32Windows.DescribeWindow(control.Handle)}");
        // Avalonia destroying its handle only parks the island, so the same source can be
        // re-attached on the next CreateNativeControlCore.
        Park();
    }

    protected override void OnDetachedFromVisualTree(global::Avalonia.VisualTreeAttachmentEventArgs e)
    {
        // Focus is handed to the root window before the island leaves, so keyboard focus is not
        // left on a window that is about to be hidden or parked.
        if (!IsParked && Win32.FocusRootIfFocusedWithin(Hwnd))
        {
            Log($"[{_tag}] island detached while focused; focus handed to "
                + Win32Windows.DescribeWindow(Win32.GetFocus()));
        }

        base.OnDetachedFromVisualTree(e);
    }

    /// <summary>
    /// Colors the window this host surfaces into, behind the island.
    /// </summary>
    private void PaintHolderSurface(nint holder)
    {
        if (_surface is not { } surface)
        {
            return;
        }

        nint brush = Win32.CreateSolidBrush(
            Win32.ColorRef(surface.R, surface.G, surface.B));
        if (brush == nint.Zero)
        {
            return;
        }

        nint replaced = Win32.SetClassLongPtr(holder, Win32.GclpHbrbackground, brush);
        // SetClassLongPtr changes the brush for the whole window class and returns the previous
        // one; only this host's earlier brush is freed, so each attach replaces it without leaking
        // GDI handles.
        if (replaced != nint.Zero && replaced == _holderBrush)
        {
            // Only a brush this host created earlier is freed; any other
            // class brush is left alone.
            Win32.DeleteObject(replaced);
        }
        // The newest brush stays the class background and is kept so the next attach can free it.
        _holderBrush = brush;
    }

    private void Log(string message)
    {
        _log?.Invoke(message);
    }

    private void LogError(string message, Exception ex)
    {
        if (_logError is not null)
        {
            _logError(message, ex);
            return;
        }

        Log($"{message} -> {ex.GetType().Name}: {ex.Message}");
    }

    /// <summary>
    /// Creates the island as a child HWND of <paramref name="parentHwnd"/>,
    /// with the element wrapped in a new <see cref="AdornerDecorator"/>, and
    /// caches it as the host's source.
    /// </summary>
    private HwndSource CreateIsland(nint parentHwnd)
    {
        HwndSourceParameters parameters = new HwndSourceParameters(_tag)
        {
            ParentWindow = parentHwnd,
            // WS_CHILD | WS_VISIBLE | WS_CLIPSIBLINGS | WS_CLIPCHILDREN
            WindowStyle = 0x56000000,
            PositionX = 0,
            PositionY = 0,
            // Never smaller than one pixel on either axis.
            Width = Math.Max(1, InitialSize.Width),
            Height = Math.Max(1, InitialSize.Height)
        };

        // Let the island acquire Win32 focus even while WPF is in menu mode.
        parameters.AcquireHwndFocusInMenuMode = true;

        var source = new HwndSource(parameters)
        {
            RootVisual = new AdornerDecorator { Child = Element },
            SizeToContent = System.Windows.SizeToContent.Manual
        };

        _source = source;

        if (_surface is { } surface)
        {
            // Clear the composition target to the surface colour.
            _source.CompositionTarget.BackgroundColor = surface;

            // Erase the client area to the surface colour as well.
            _source.AddHook(EraseToSurface);
        }

        // Fires on the first rendered frame and is what switches NotifyWhenRendered from the
        // first-frame list to the per-frame path.
        _source.ContentRendered += (_, _) => OnContentRendered();

        HookKeys();

        Log($"[{_tag}] island created hwnd=0x{_source.Handle.ToInt64():X} "
            + $"sizeToContent={_source.SizeToContent} "
            + $"root={_source.RootVisual?.GetType().Name ?? "<null>"} "
            + $"compositionTarget={(_source.CompositionTarget is null ? "none" : "ready")} "
            + $"size={parameters.Width}x{parameters.Height} "
            + $"background={_surface?.ToString(CultureInfo.InvariantCulture) ?? "none"}");
        // The callback runs inside Avalonia's handle creation; an exception is logged here so it
        // does not abort creating the handle.
        try
        {
            _onIslandCreated?.Invoke();
        }
        catch (Exception ex)
        {
            LogError($"[{_tag}] island created callback threw", ex);
        }

        return _source;
    }

    /// <summary>
    /// Handles WM_ERASEBKGND by filling the island's whole client area with
    /// the surface colour.
    /// </summary>
    private nint EraseToSurface(
        nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        if (msg != Win32.WmEraseBkgnd)
        {
            return nint.Zero;
        }

        // The client rect is read on each erase so the fill covers the island's current size.
        if (_surface is not { } surface
            || !Win32.GetClientRect(hwnd, out Win32.Rect client))
        {
            return nint.Zero;
        }

        nint brush = Win32.CreateSolidBrush(
            Win32.ColorRef(surface.R, surface.G, surface.B));
        if (brush == nint.Zero)
        {
            return nint.Zero;
        }

        try
        {
            // wParam of WM_ERASEBKGND is the device context to paint into; a nonzero return tells
            // Windows the background is already erased.
            handled = Win32.FillRect(wParam, ref client, brush);
        }
        finally
        {
            // A brush is created per message and deleted here even if FillRect throws, so no GDI
            // handle survives the message.
            Win32.DeleteObject(brush);
        }

        return handled ? new nint(1) : nint.Zero;
    }

    /// <summary>
    /// Marks the island rendered and runs any callbacks awaiting its first frame.
    /// </summary>
    private void OnContentRendered()
    {
        _rendered = true;

        Action pending = _awaitingFirstFrame;
        _awaitingFirstFrame = null;
        pending?.Invoke();
    }

    /// <summary>
    /// Re-parents the existing island under <paramref name="parentHwnd"/> and
    /// shows it without activating it.
    /// </summary>
    private HwndSource ReAttachIsland(HwndSource source, nint parentHwnd)
    {
        if (!Win32.TrySetParent(source.Handle, parentHwnd, out int error))
        {
            LogError(
                $"[{_tag}] island re-attach: SetParent failed err={error} "
                + $"child={Win32Windows.DescribeWindow(source.Handle)} "
                + $"parent={Win32Windows.DescribeWindow(parentHwnd)}",
                new Win32Exception(error));
        }
        else
        {
            Log($"[{_tag}] island re-attached {Win32Windows.DescribeWindow(source.Handle)}");
        }

        // SW_SHOWNOACTIVATE shows the island again without taking activation from the owning
        // window.
        Win32.ShowWindow(source.Handle, Win32.SwShownoactivate);
        return source;
    }

    private void HookKeys()
    {
        // The handlers are attached at most once, and not at all when nobody listens to either key
        // event.
        if (_keyHooked || (_onUnhandledKey is null && _onKeyUp is null))
        {
            return;
        }

        _keyHooked = true;
        Element.KeyDown += OnKeyDown;

        // Releases are reported even when the island's tree handled them.
        Element.AddHandler(UIElement.KeyUpEvent,
            new KeyEventHandler(OnKeyUp), handledEventsToo: true);
    }

    private void UnhookKeys()
    {
        if (!_keyHooked)
        {
            return;
        }

        _keyHooked = false;
        Element.KeyDown -= OnKeyDown;
        // A new delegate on the same target and method compares equal, so this removes the handler
        // added in HookKeys.
        Element.RemoveHandler(UIElement.KeyUpEvent,
            new KeyEventHandler(OnKeyUp));
    }

    /// <summary>
    /// Offers a <see cref="UIElement.KeyDown"/> the island's own tree did not
    /// handle to the owner, and marks it handled when the owner claims it.
    ///
    /// Scoped to <see cref="Element"/>, so this subscription never sees input
    /// anywhere else in the window.
    /// </summary>
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (_onUnhandledKey is null || e.IsRepeat)
        {
            // Auto-repeats of a held key are not offered.
            return;
        }

        Keys key = ToWinFormsKey(e);
        // Modifier state is read from the keyboard when the event is handled, not from the event
        // itself.
        ModifierKeys modifiers = Keyboard.Modifiers;

        if (_onUnhandledKey(
            key,
            (modifiers & ModifierKeys.Control) != 0,
            (modifiers & ModifierKeys.Alt) != 0,
            (modifiers & ModifierKeys.Shift) != 0))
        {
            e.Handled = true;
        }
    }

    private void OnKeyUp(object sender, KeyEventArgs e)
    {
        _onKeyUp?.Invoke(ToWinFormsKey(e));
    }

    private static Keys ToWinFormsKey(KeyEventArgs e) =>
        // WPF reports Alt-chorded keys as Key.System with the real key in
        // SystemKey; translating e.Key for them yields Key.None.
        (Keys)KeyInterop.VirtualKeyFromKey(
            e.Key == Key.System ? e.SystemKey : e.Key);

    private static nint ParkingHwnd(Action<string> log)
    {
        if (_parkingWindow is null)
        {
            // The form is shared by every host in the process and is never disposed; it is created
            // on the first park, on the calling thread.
            _parkingWindow = new Forms.Form
            {
                ShowInTaskbar = false,
                FormBorderStyle = Forms.FormBorderStyle.None,
                StartPosition = Forms.FormStartPosition.Manual,
                Location = new System.Drawing.Point(-32000, -32000),
                Size = new System.Drawing.Size(1, 1)
            };
            log?.Invoke($"island parking window {Win32Windows.DescribeWindow(_parkingWindow.Handle)}");
        }

        // Reading Handle creates the native window the first time it is read, without showing the
        // form.
        return _parkingWindow.Handle;
    }
}
