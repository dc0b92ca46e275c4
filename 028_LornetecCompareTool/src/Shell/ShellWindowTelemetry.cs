/*
 * Turns the window's Opened, SizeChanged and PositionChanged events, plus window states reported
 * by the caller, into log lines sent through TrackInsightsPubSub. When the window opens, a call
 * posted at background priority logs the shown size and the monitor environment, and bounds
 * tracking begins only after that. Later bounds events while the window is Normal open a session
 * whose baseline is the last settled bounds. A 250ms DispatcherTimer that restarts on each event
 * closes the session when events stop, logging end lines by comparing the final bounds with that
 * baseline. A window state change drops an open session, and Detach unhooks everything.
 */
using System;
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using Avalonia.Threading;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.CompareTool.Shell
{
    /// <summary>
    /// Coalesced window-resize telemetry for the shell window. Resize and move sessions are
    /// detected by coalescing SizeChanged and PositionChanged events: the first size change of
    /// a burst emits ResizeStart, and once the bounds stop changing for a quiet period (250ms),
    /// one ResizeEnd and/or MoveEnd is emitted for the session.
    /// </summary>
    internal sealed class ShellWindowTelemetry
    {
        /// <summary>
        /// The counter is never reset, so after 30 ResizeEnd lines later sessions still log MoveEnd
        /// but no further ResizeEnd.
        /// </summary>
        private const int ResizeEndLogCap = 30;

        private readonly Window _window;
        private readonly string _windowName;
        private readonly DispatcherTimer _idleTimer;
        private readonly Stopwatch _shownStopwatch = new Stopwatch();

        /// <summary>
        /// Settled bounds from the open, the last tick or the last state change. A new session
        /// copies them as its baseline, so bounds events never update this field while a session
        /// runs.
        /// </summary>
        private Rect _lastBounds;
        private Rect _sessionStartBounds;
        private DateTime _sessionStartUtc;
        private bool _sessionActive;
        /// <summary>
        /// Reset whenever a session opens, so each session logs at most one ResizeStart.
        /// </summary>
        private bool _sessionStartLogged;
        private bool _firstResizeLogged;
        private bool _detached;
        /// <summary>
        /// Until the posted initial emission sets this, every bounds event is ignored. It also
        /// makes a second Opened emit nothing.
        /// </summary>
        private bool _shownInitialEmitted;
        private int _resizeEndLogCount;
        /// <summary>
        /// Stored as the enum name and compared by ordinal string equality.
        /// </summary>
        private string _lastWindowState;

        /// <summary>
        /// Gets or sets whether the shell window first opened with geometry restored from the
        /// last session. Carried onto the WindowShown (Initial) line.
        /// </summary>
        public bool RestoredFromSavedGeometry { get; set; }

        public ShellWindowTelemetry(Window window, string windowName)
        {
            _window = window;
            _windowName = windowName;
            _lastWindowState = window.WindowState.ToString();

            // Created stopped. Only OnBoundsMetricChanged starts it, and every tick stops it.
            _idleTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            _idleTimer.Tick += OnIdleTimerTick;

            // These handlers stay attached until Detach is called.
            _window.Opened += OnWindowOpened;
            _window.SizeChanged += OnSizeChanged;
            _window.PositionChanged += OnPositionChanged;
        }

        /// <summary>
        /// Reports the current window state (e.g. from the window's StateChanged callback);
        /// emits a WindowStateChanged log line whenever it differs from the last reported one.
        /// </summary>
        /// <param name="state">The window's current WindowState.</param>
        public void ReportWindowState(WindowState state)
        {
            string current = state.ToString();
            if (string.Equals(_lastWindowState, current, StringComparison.Ordinal))
            {
                return;
            }

            string previous = _lastWindowState;
            _lastWindowState = current;

            // Any state transition ends a drag session measurement.
            CloseSession();

            // The last argument is passed as the literal "Unknown".
            LogDto(LoggingDtoBuilder.BuildForWindowStateChanged(_windowName, previous, current, "Unknown"));
        }

        /// <summary>
        /// Stops the idle timer and unsubscribes from the window's events.
        /// </summary>
        public void Detach()
        {
            // Makes repeated Detach calls a no-op.
            if (_detached)
            {
                return;
            }

            _detached = true;
            _idleTimer.Stop();
            _idleTimer.Tick -= OnIdleTimerTick;
            _window.Opened -= OnWindowOpened;
            _window.SizeChanged -= OnSizeChanged;
            _window.PositionChanged -= OnPositionChanged;

        }

        private static void LogDto(LoggingDto loggingDto)
        {
            // Every telemetry line in this class goes through this singleton.
            TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
        }

        private static bool DiffersMeaningfully(double a, double b)
        {
            // Threshold of half a DIP: a width going from 800 to 800.4 counts as unchanged, and
            // from 800 to 801 as changed.
            return Math.Abs(a - b) > 0.5;
        }

        private static bool NearlyEqual(double a, double b)
        {
            // Tolerance of 6 DIP for matching work-area edges and halves: 1914 matches 1920, and
            // 1913 does not.
            return Math.Abs(a - b) <= 6.0;
        }

        private static bool SizeChanged(Rect before, Rect after)
        {
            return DiffersMeaningfully(before.Width, after.Width)
                || DiffersMeaningfully(before.Height, after.Height);
        }

        private static bool PositionChanged(Rect before, Rect after)
        {
            return DiffersMeaningfully(before.X, after.X) || DiffersMeaningfully(before.Y, after.Y);
        }

        /// <summary>
        /// Returns the edge or corner label implied by the changed bounds,
        /// or "Unknown" if neither a horizontal nor a vertical edge changed.
        /// </summary>
        private static string ClassifyResizeEdge(Rect before, Rect after)
        {
            // Left and top are inferred from X and Y moving, and right and bottom from size alone.
            // Dragging the left edge changes both X and width, and the left check wins.
            bool leftChanged = DiffersMeaningfully(before.X, after.X);
            bool topChanged = DiffersMeaningfully(before.Y, after.Y);
            bool rightChanged = DiffersMeaningfully(before.Width, after.Width);
            bool bottomChanged = DiffersMeaningfully(before.Height, after.Height);

            // A top-left corner drag changes all four values and gives "TopLeft". A right-edge
            // drag changes only the width and gives "Right".
            string horizontal = leftChanged ? "Left" : rightChanged ? "Right" : null;
            string vertical = topChanged ? "Top" : bottomChanged ? "Bottom" : null;

            if (horizontal is null && vertical is null)
            {
                return "Unknown";
            }

            if (horizontal is null)
            {
                return vertical;
            }

            if (vertical is null)
            {
                return horizontal;
            }

            return vertical + horizontal;
        }

        private static bool Intersects(PixelRect a, PixelRect b)
        {
            // Comparisons are strict, so rectangles that only touch do not intersect: a screen
            // spanning 0..1920 and a window at X=1920 give false.
            return a.X < b.X + b.Width
                && b.X < a.X + a.Width
                && a.Y < b.Y + b.Height
                && b.Y < a.Y + a.Height;
        }

        private void OnWindowOpened(object sender, EventArgs e)
        {
            // Capture geometry synchronously, but defer the Initial log to background
            // priority so it does not block Opened.
            _lastBounds = GetWindowBounds();
            Dispatcher.UIThread.Post(EmitInitialLineAndEnvironment, DispatcherPriority.Background);
        }

        private void EmitInitialLineAndEnvironment()
        {
            // Covers Opened being raised again, or Detach running before the posted call does.
            if (_shownInitialEmitted || _detached)
            {
                return;
            }

            _shownInitialEmitted = true;
            // Runs from the shown line to the first ResizeEnd and feeds the FirstResize line.
            _shownStopwatch.Start();
            _lastWindowState = _window.WindowState.ToString();
            // Read again because the posted call runs after Opened returns. These bounds become
            // the baseline for the first session.
            _lastBounds = GetWindowBounds();

            LogDto(LoggingDtoBuilder.BuildForWindowShownInitial(
                _windowName, _lastBounds.Width, _lastBounds.Height, RestoredFromSavedGeometry));

            (int monitorCount, int primaryMonitorIndex, int launchMonitorIndex,
             int workingWidth, int workingHeight, int fullWidth, int fullHeight,
             (double xDpiRatio, double yDpiRatio, int zoomLevelPercent) scaling) = ReadMonitorEnvironment();

            LogDto(LoggingDtoBuilder.BuildForWindowEnvironment(_windowName,
                monitorCount, primaryMonitorIndex, launchMonitorIndex,
                workingWidth, workingHeight, fullWidth, fullHeight,
                scaling.xDpiRatio, scaling.yDpiRatio, scaling.zoomLevelPercent));
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnBoundsMetricChanged();
        }

        private void OnPositionChanged(object sender, PixelPointEventArgs e)
        {
            OnBoundsMetricChanged();
        }

        private void OnBoundsMetricChanged()
        {
            // Bounds events are ignored before the initial line and in any state other than
            // Normal, such as Maximized or Minimized.
            if (!_shownInitialEmitted || _window.WindowState != WindowState.Normal)
            {
                return;
            }

            // The first event of a burst opens the session. The baseline is _lastBounds, not the
            // current bounds, because the current bounds already include this first change.
            if (!_sessionActive)
            {
                _sessionActive = true;
                _sessionStartLogged = false;
                _sessionStartBounds = _lastBounds;
                _sessionStartUtc = DateTime.UtcNow;
            }

            Rect current = GetWindowBounds();

            // A pure move never logs ResizeStart, since only width and height are compared against
            // the baseline.
            if (!_sessionStartLogged && SizeChanged(_sessionStartBounds, current))
            {
                _sessionStartLogged = true;
                string edge = ClassifyResizeEdge(_sessionStartBounds, current);
                LogDto(LoggingDtoBuilder.BuildForWindowResizeStart(_windowName, edge,
                    _sessionStartBounds.Width, _sessionStartBounds.Height));
            }

            // Stopping and then starting restarts the 250ms countdown, so the tick fires only
            // after 250ms with no bounds events.
            _idleTimer.Stop();
            _idleTimer.Start();
        }

        private void OnIdleTimerTick(object sender, EventArgs e)
        {
            // Stopped first so the timer acts as a one-shot. It restarts only on the next bounds
            // event.
            _idleTimer.Stop();

            // A tick with no open session does nothing.
            if (!_sessionActive)
            {
                return;
            }

            _sessionActive = false;

            Rect startSnapshot = _sessionStartBounds;
            Rect endBounds = GetWindowBounds();
            _lastBounds = endBounds;
            // Measured from the first event to the tick, so it includes the quiet period: events
            // spread over 1000ms give about 1250ms.
            double durationMs = (DateTime.UtcNow - _sessionStartUtc).TotalMilliseconds;
            string monitorBucket = GetMonitorBucket(endBounds);

            // The check compares end bounds with the baseline, so a resize that returns within 0.5
            // DIP of its start logs ResizeStart but no ResizeEnd.
            if (SizeChanged(startSnapshot, endBounds) && _resizeEndLogCount < ResizeEndLogCap)
            {
                _resizeEndLogCount++;
                // True when either client dimension is within 1 DIP of the window's minimum, for
                // example MinWidth 400 and a width of 401.
                bool offScreen = endBounds.Width <= _window.MinWidth + 1
                    || endBounds.Height <= _window.MinHeight + 1;
                bool crossedMonitor = HasReachedOtherScreens();

                LogDto(LoggingDtoBuilder.BuildForWindowResizeEnd(_windowName,
                    endBounds.Width, endBounds.Height, durationMs,
                    offScreen, crossedMonitor, monitorBucket));

                // Logged once per instance, alongside the first ResizeEnd, with the time since the
                // shown line.
                if (!_firstResizeLogged)
                {
                    _firstResizeLogged = true;
                    LogDto(LoggingDtoBuilder.BuildForWindowFirstResize(_windowName,
                        _shownStopwatch.Elapsed.TotalMilliseconds,
                        endBounds.Width, endBounds.Height));
                }
            }

            // This check is independent of the cap, so a corner drag can log both ResizeEnd and
            // MoveEnd.
            if (PositionChanged(startSnapshot, endBounds))
            {
                LogDto(LoggingDtoBuilder.BuildForWindowMoveEnd(_windowName,
                    endBounds.X, endBounds.Y, monitorBucket));
            }
        }

        private void CloseSession()
        {
            _idleTimer.Stop();
            // The session ends without any end lines. Refreshing _lastBounds makes the bounds
            // after the transition the next session's baseline.
            _sessionActive = false;
            _lastBounds = GetWindowBounds();
        }

        // Window bounds in device-independent pixels: Window.Position is in physical pixels,
        // so it is divided by the desktop scaling; ClientSize is used as it is.
        private Rect GetWindowBounds()
        {
            // A non-positive scaling is treated as 1.
            double scaling = _window.DesktopScaling;
            if (scaling <= 0)
            {
                scaling = 1.0;
            }

            Size clientSize = _window.ClientSize;
            PixelPoint position = _window.Position;
            // Only the position is scaled: X=1920 physical at scaling 1.5 gives 1280 DIP, while
            // width and height come straight from ClientSize.
            return new Rect(position.X / scaling, position.Y / scaling,
                clientSize.Width, clientSize.Height);
        }

        private string GetMonitorBucket(Rect bounds)
        {
            // Returns "None" when no screen is found for the window.
            Screen screen = _window.Screens.ScreenFromWindow(_window);
            if (screen is null)
            {
                return "None";
            }

            double scaling = screen.Scaling <= 0 ? 1.0 : screen.Scaling;
            PixelRect work = screen.WorkingArea;
            double workLeft = work.X / scaling;
            double workTop = work.Y / scaling;
            // workRight and workBottom hold the working area's width and height in DIP, so the
            // right edge is workLeft + workRight.
            double workRight = work.Width / scaling;
            double workBottom = work.Height / scaling;

            bool leftEdge = NearlyEqual(bounds.X, workLeft);
            bool topEdge = NearlyEqual(bounds.Y, workTop);
            bool rightEdge = NearlyEqual(bounds.X + bounds.Width, workLeft + workRight);
            bool bottomEdge = NearlyEqual(bounds.Y + bounds.Height, workTop + workBottom);
            bool widthHalf = NearlyEqual(bounds.Width, workRight / 2);
            bool heightHalf = NearlyEqual(bounds.Height, workBottom / 2);

            // Checked in order, so "MaximizedLike" wins first. Example: a work area of 3840x2100
            // at scaling 2 is 1920x1050 DIP, and a window at 0,0 sized 960x1050 gives "LeftHalf",
            // since its height is not half and no quadrant matches.
            if (leftEdge && topEdge && rightEdge && bottomEdge)
            {
                return "MaximizedLike";
            }

            if (leftEdge && topEdge && bottomEdge && widthHalf)
            {
                return "LeftHalf";
            }

            if (rightEdge && topEdge && bottomEdge && widthHalf)
            {
                return "RightHalf";
            }

            if (leftEdge && topEdge && widthHalf && heightHalf)
            {
                return "TopLeftQuadrant";
            }

            if (rightEdge && topEdge && widthHalf && heightHalf)
            {
                return "TopRightQuadrant";
            }

            if (leftEdge && bottomEdge && widthHalf && heightHalf)
            {
                return "BottomLeftQuadrant";
            }

            if (rightEdge && bottomEdge && widthHalf && heightHalf)
            {
                return "BottomRightQuadrant";
            }

            return "None";
        }

        // Reads the native window rectangle and counts the screens whose bounds it intersects.
        private bool HasReachedOtherScreens()
        {
            System.Drawing.Rectangle rect = default;
            // With no handle, a zero handle or a failed rectangle query, the crossed-monitor flag
            // is false.
            if (_window.TryGetPlatformHandle() is not { } handle
                || handle.Handle == System.IntPtr.Zero
                || !Win32Windows.TryGetWindowRect(handle.Handle, out rect))
            {
                return false;
            }

            // The native rectangle is compared in physical pixels with each screen's Bounds.
            var windowRect = new PixelRect(rect.X, rect.Y, rect.Width, rect.Height);
            int intersectingScreens = 0;
            foreach (Screen screen in _window.Screens.All)
            {
                if (Intersects(screen.Bounds, windowRect))
                {
                    intersectingScreens++;
                }
            }

            // A window lying wholly on one screen gives false.
            return intersectingScreens > 1;
        }

        // Enumerates _window.Screens.All for the monitor count, the primary screen and the
        // screen the window is on, and reads that screen's working area, bounds and scaling.
        private (int monitorCount, int primaryMonitorIndex, int launchMonitorIndex,
            int workingWidth, int workingHeight,
            int fullWidth, int fullHeight,
            (double xDpiRatio, double yDpiRatio, int zoomLevelPercent)) ReadMonitorEnvironment()
        {
            // The index of each screen in this list is what the primary and launch fields report.
            var screens = _window.Screens.All;
            Screen windowScreen = _window.Screens.ScreenFromWindow(_window);

            // Each index stays -1 when no matching screen is found. If several screens report
            // IsPrimary, the last one wins.
            int primaryIndex = -1;
            int launchIndex = -1;

            for (int i = 0; i < screens.Count; i++)
            {
                if (screens[i].IsPrimary)
                {
                    primaryIndex = i;
                }

                if (windowScreen is not null && screens[i].Equals(windowScreen))
                {
                    launchIndex = i;
                }
            }

            // With no window screen, all sizes are zero.
            PixelRect work = windowScreen?.WorkingArea ?? default;
            PixelRect full = windowScreen?.Bounds ?? default;
            // With no window screen, the scaling falls back to DesktopScaling. Example: a scaling
            // of 1.25 gives ratios of 1.25 and a zoom of 125.
            double scaling = windowScreen?.Scaling ?? _window.DesktopScaling;

            // Avalonia exposes one scaling per Screen, so xDpiRatio and yDpiRatio both
            // use it and the zoom level is round(100 * Scaling).
            return (
                screens.Count,
                primaryIndex,
                launchIndex,
                work.Width,
                work.Height,
                full.Width,
                full.Height,
                (scaling, scaling, (int)System.Math.Round(100.0 * scaling)));
        }
    }
}
