using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Lornetec.Tabs.Avalonia.Controls;
#if AVALONIA_WIN32 || AVALONIA_X11 || AVALONIA_MACOS || AVALONIA_BROWSER
using Lornetec.Tabs.Avalonia.Platform.Native;
#endif

namespace Lornetec.Tabs.Avalonia.Platform
{
    /// <summary>Follow-window movement request target.</summary>
    internal enum FollowWriteMode
    {
        /// <summary>Move immediately on the pointer event.</summary>
        Immediate,
        /// <summary>Coalesce until the next frame boundary.</summary>
        PerFrame
    }

    /// <summary>Escape route available to the follow-window presenter.</summary>
    internal enum CarrierHideStrategy
    {
        /// <summary>The presenter can hide the window reliably.</summary>
        Hide,
        /// <summary>The presenter must park the window offscreen.</summary>
        ParkOffscreen
    }

    /// <summary>Frame timing source for drag animations.</summary>
    internal interface IDragAnimationClock
    {
        /// <summary>Current time in milliseconds.</summary>
        long NowMs { get; }
        /// <summary>Requests a callback on the next frame of the given top level.</summary>
        void RequestFrame(TopLevel topLevel, Action<TimeSpan> onFrame);
    }

    /// <summary>Converts between visual-local, screen, device and DIP coordinates.</summary>
    internal interface IDragCoordinateMapper
    {
        PixelPoint ToScreen(Visual visual, Point local);
        Point ToLocal(Visual visual, PixelPoint screen);
        double ScalingAt(PixelPoint screen, Window fallback);
        double WindowScaling(Window window);
        PixelVector ToDevice(Point offset, double scaling);
        Point ToDip(PixelVector offset, double scaling);
        PixelPoint FollowOrigin(PixelPoint cursorScreen, Point grabOffset, double scaling);
    }

    /// <summary>Finds a compatible tab container under a screen point.</summary>
    internal interface IDropTargetProbe
    {
        TabsControl Probe(string partition, Window exclude, PixelPoint screen, double inset = 0d);
    }

    /// <summary>Shows, hides and closes the follow carrier window.</summary>
    internal interface IFollowWindowPresenter
    {
        CarrierHideStrategy HideStrategy { get; }
        Point Show(Window window, TabsControl carrierTabs, CarrierPlacement? placement);
        void Hide(Window window);
        void Reveal(Window window, PixelPoint position);
        void Close(Window window);
    }

    /// <summary>Captures and releases the source pointer.</summary>
    internal interface IPointerCaptureBroker
    {
        bool SupportsRetainedCaptureAcrossWindows { get; }
        void Capture(IPointer pointer, IInputElement target);
        void Release(IPointer pointer);
    }

    /// <summary>Issues window move requests.</summary>
    internal interface IWindowPositioner
    {
        FollowWriteMode WriteMode { get; }
        void RequestFollowPosition(Window window, PixelPoint position);
        void MoveTo(Window window, PixelPoint position);
        void Reset();
    }

    /// <summary>Injected dependency bundle for a drag session.</summary>
    internal interface ITabDragPlatform
    {
        /// <summary>Maps between Avalonia root, Visual, and screen coordinates.</summary>
        IDragCoordinateMapper Coordinates { get; }
        /// <summary>Issues ordinary window move requests.</summary>
        IWindowPositioner Positioner { get; }
        /// <summary>Manages the mouse-owned follow carrier window.</summary>
        IFollowWindowPresenter FollowWindows { get; }
        /// <summary>Finds compatible tab containers under a screen point.</summary>
        IDropTargetProbe DropTargets { get; }
        /// <summary>Starts and ends reliable source-pointer capture.</summary>
        IPointerCaptureBroker PointerCapture { get; }
        /// <summary>Queries and changes native window activation.</summary>
        IWindowActivator Windows { get; }
        /// <summary>Observes frame timing requests on the UI thread.</summary>
        IDragAnimationClock Clock { get; }
        /// <summary>Starts native held-header movement where available.</summary>
        IWindowMoveLoop MoveLoop { get; }
    }
}
