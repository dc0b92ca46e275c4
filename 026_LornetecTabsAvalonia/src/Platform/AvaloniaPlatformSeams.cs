using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Lornetec.Tabs.Avalonia.Reorder;

namespace Lornetec.Tabs.Avalonia.Platform;

/// <summary>
/// The platform-service bundle the drag choreographies consume: coordinate
/// mapping, drop-target resolution, follow-window presentation, pointer
/// capture, activation, the native move loop, the animation clock and the
/// window positioner.
/// </summary>
internal sealed class DefaultTabDragPlatform : ITabDragPlatform
{
    public DefaultTabDragPlatform()
    {
        Coordinates = new DragCoordinateMapper();
        DropTargets = new RegistryDropTargetProbe();
        PointerCapture = new PointerCaptureBroker();
        Windows = new WindowActivator();
        // Only Windows gets the native move loop; other platforms report unsupported and move the
        // window by hand.
        MoveLoop = OperatingSystem.IsWindows() ? new Win32WindowMoveLoop() : new UnsupportedWindowMoveLoop();
        Clock = new RenderFrameClock();
        // Both the positioner and the presenter share this clock and the one mapper, so follow
        // moves and coordinate math stay consistent.
        Positioner = new WindowPositioner(Clock, FollowWriteMode.Immediate);
        FollowWindows = new FollowWindowPresenter(Positioner, CarrierHideStrategy.Hide, Coordinates);
    }

    public IDragCoordinateMapper Coordinates { get; }

    public IWindowPositioner Positioner { get; }

    public IFollowWindowPresenter FollowWindows { get; }

    public IDropTargetProbe DropTargets { get; }

    public IPointerCaptureBroker PointerCapture { get; }

    public IWindowActivator Windows { get; }

    public IWindowMoveLoop MoveLoop { get; }

    public IDragAnimationClock Clock { get; }
}

/// <summary>
/// The animation clock: paced by the render loop (RequestAnimationFrame)
/// when a top level anchors it, else a single dispatcher post at render
/// priority with a zero timestamp, with the wall clock from
/// <see cref="Environment.TickCount64"/> either way.
/// </summary>
internal sealed class RenderFrameClock : IDragAnimationClock
{
    public long NowMs => Environment.TickCount64;

    public void RequestFrame(TopLevel? topLevel, Action<TimeSpan> onFrame)
    {
        if (topLevel is not null)
        {
            // RequestAnimationFrame fires once per request; callers must request again for every
            // frame.
            topLevel.RequestAnimationFrame(onFrame);
            return;
        }

        // Without a top level there is no render loop, so a zero timestamp stands in and callers
        // should use NowMs for timing.
        Dispatcher.UIThread.Post(() => onFrame(TimeSpan.Zero), DispatcherPriority.Render);
    }
}

/// <summary>
/// The <see cref="IDragCoordinateMapper"/>: Avalonia's visual
/// PointToScreen/PointToClient for in-strip mapping and pure device-pixel
/// math for offsets, with the scaling of the screen under a point when a
/// drag crosses displays.
/// </summary>
internal sealed class DragCoordinateMapper : IDragCoordinateMapper
{
    public PixelPoint ToScreen(Visual visual, Point local) => visual.PointToScreen(local);

    public Point ToLocal(Visual visual, PixelPoint screen) => visual.PointToClient(screen);

    public double ScalingAt(PixelPoint screen, Window fallback)
    {
        var onScreen = fallback?.Screens?.ScreenFromPoint(screen)?.Scaling;
        // Non-positive or missing screen scaling falls through to desktop scaling, then to 1.
        if (onScreen is > 0)
        {
            return onScreen.Value;
        }

        var desktop = fallback?.DesktopScaling ?? 0;
        return desktop > 0 ? desktop : 1;
    }

    public double WindowScaling(Window window)
    {
        if (window.RenderScaling > 0)
        {
            return window.RenderScaling;
        }

        // Realized but unrendered (offscreen/headless): the screen the window
        // stands on is the best scaling available.
        return ScalingAt(window.Position, window);
    }

    public PixelVector ToDevice(Point offset, double scaling) => DeviceOffset(offset, scaling);

    public Point ToDip(PixelVector offset, double scaling) => DipOffset(offset, scaling);

    public PixelPoint FollowOrigin(PixelPoint cursorScreen, Point grabOffset, double scaling)
        => OriginFor(cursorScreen, grabOffset, scaling);

    /// <summary>A DIP offset in device pixels, rounded per axis.</summary>
    public static PixelVector DeviceOffset(Point offset, double scaling)
    {
        var factor = Sanitize(scaling);
        // Each axis is rounded separately: (10.5, 3.2) at scale 1.5 becomes (16, 5).
        return new PixelVector((int)Math.Round(offset.X * factor), (int)Math.Round(offset.Y * factor));
    }

    /// <summary>A device-pixel offset in DIPs.</summary>
    public static Point DipOffset(PixelVector offset, double scaling)
    {
        var factor = Sanitize(scaling);
        // Inexact inverse of DeviceOffset, since that rounds to whole pixels.
        return new Point(offset.X / factor, offset.Y / factor);
    }

    /// <summary>The window origin that puts the grab offset under the cursor.</summary>
    public static PixelPoint OriginFor(PixelPoint cursorScreen, Point grabOffset, double scaling)
        => cursorScreen - DeviceOffset(grabOffset, scaling);

    /// <summary>
    /// Non-positive and NaN scalings become 1, so division never hits zero.
    /// </summary>
    private static double Sanitize(double scaling) => scaling > 0 ? scaling : 1;
}

/// <summary>
/// The <see cref="IDropTargetProbe"/> over the registry's hit-testable screen
/// rects (<see cref="TabStripRegistry"/>).
/// </summary>
internal sealed class RegistryDropTargetProbe : IDropTargetProbe
{
    public TabsControl? Probe(string partition, Window? exclude, PixelPoint screen, double inset = 0)
        => TabStripRegistry.Query(partition, exclude, screen.X, screen.Y, inset);
}

/// <summary>
/// A follower window's placement: the cursor's screen point, the grab offset
/// within the dragged tab, and the source scaling.
/// </summary>
internal readonly record struct CarrierPlacement(PixelPoint CursorScreen, Point TabGrabOffset, double Scaling);

/// <summary>
/// The move loop for platforms without a native one: reports unsupported so
/// callers fall back to moving the window themselves.
/// </summary>
internal sealed class UnsupportedWindowMoveLoop : IWindowMoveLoop
{
    public bool IsSupported => false;

    public MoveLoopOutcome Run(Window window, Action<PixelPoint> onMoved)
    {
        throw new InvalidOperationException("This platform has no window move loop.");
    }

    public void Cancel(Window window)
    {
    }
}
