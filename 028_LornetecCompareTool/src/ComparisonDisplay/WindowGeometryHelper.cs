/*
 * Restores, clamps and saves a window's size, position and maximized state. Thin wrappers connect
 * it to the compare selector and main windows through FeatureConfigurationRegistry. Applying runs
 * in a fixed order: compute the size in DIU from saved or default values, set Width and Height,
 * compute a centered and clamped position in physical pixels on the window's monitor, move the
 * window with SetWindowPos, then set the startup location and state. Saving stores the state and,
 * for a normal window only, the size. The computation helpers are internal and take plain numbers
 * and tuples, with no window or screen access.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Lornetec.CompareTool.Configuration;
using Lornetec.Settings;
using log4net;
using WinForms = System.Windows.Forms;

namespace Lornetec.CompareTool.ComparisonDisplay;

public static class WindowGeometryHelper
{
    private static readonly ILog log = LogManager.GetLogger(typeof(WindowGeometryHelper));

    /// <summary>
    /// Minimum window size in DIU; ComputeRestoredSize applies it after the virtual-screen cap, so
    /// the minimum wins when the virtual screen is smaller.
    /// </summary>
    public const double MinWindowWidthDiu = 700;
    public const double MinWindowHeightDiu = 400;

    /// <summary>
    /// True when a state is stored and either both dimensions are positive or the state is
    /// "Maximized" in any letter case. For example, state "Normal" with width 0 gives false, while
    /// "maximized" with no size gives true.
    /// </summary>
    public static bool HasSavedGeometry(Func<string> getState, Func<int> getWidth, Func<int> getHeight)
    {
        var state = getState();
        var width = getWidth();
        var height = getHeight();

        var hasStoredSize = width > 0 && height > 0;
        return !string.IsNullOrWhiteSpace(state) &&
               (hasStoredSize || state.Equals("Maximized", StringComparison.OrdinalIgnoreCase));
    }

    public static void ApplySavedGeometry(Window window, Func<bool> getRememberMax, Func<string> getState,
        Func<int> getWidth, Func<int> getHeight)
    {
        var rememberMaximized = getRememberMax();
        var state = getState();
        // Maximizing needs both the remember-maximized setting and a stored "Maximized" state;
        // otherwise the window opens in Normal state.
        var shouldMaximize = rememberMaximized && state.Equals("Maximized", StringComparison.OrdinalIgnoreCase);

        var savedWidth = getWidth();
        var savedHeight = getHeight();

        // The normal-state size and position are applied even when the window will be maximized,
        // so the window has a sized and placed normal-state rectangle to restore to.
        ApplyRestoredGeometry(window, savedWidth, savedHeight);

        // Manual stops WPF from applying a centering startup location over the position already
        // set through SetWindowPos.
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.WindowState = shouldMaximize ? WindowState.Maximized : WindowState.Normal;
    }

    private static void ApplyRestoredGeometry(Window window, double savedWidthDiu, double savedHeightDiu)
    {
        // The size is computed in DIU from the monitor's work area and the virtual screen, both
        // divided by the window's current DPI scale.
        var workAreaDiu = GetMonitorWorkingAreaInDiu(window);
        var virtualScreenDiu = GetVirtualScreenInDiu(window);

        var (restoredWidth, restoredHeight) = ComputeRestoredSize(
            savedWidthDiu, savedHeightDiu,
            workAreaDiu.width, workAreaDiu.height,
            virtualScreenDiu.width, virtualScreenDiu.height);

        window.Width = restoredWidth;
        window.Height = restoredHeight;

        // The position is computed in physical pixels, because WinForms screen rectangles are in
        // pixels; the DIU size is multiplied by the current DPI scale to match. EnsureHandle
        // creates the HWND if the window has not been shown yet.
        var workingArea = WinForms.Screen.FromHandle(new WindowInteropHelper(window).EnsureHandle()).WorkingArea;
        var virtualScreen = WinForms.SystemInformation.VirtualScreen;
        var dpi = VisualTreeHelper.GetDpi(window);

        var (leftPx, topPx) = ComputeRestoredPositionPx(
            (workingArea.Left, workingArea.Top, workingArea.Width, workingArea.Height),
            (virtualScreen.Left, virtualScreen.Top, virtualScreen.Width, virtualScreen.Height),
            restoredWidth, restoredHeight, dpi.DpiScaleX, dpi.DpiScaleY);

        PlaceAtPhysical(window, leftPx, topPx);
    }

    /// <summary>
    /// Centers the window on the work area, then clamps each axis so the window lies inside the
    /// virtual screen. Example: a work area of (0, 0, 1920, 1040) and a 1000 x 600 DIU window at
    /// scale 1.5 give 1500 x 900 px, so left is 210 and top is 70. A virtual screen of (0, 0, 3840,
    /// 1080) allows up to 2340 and 180, so both values stay.
    /// </summary>
    internal static (double left, double top) ComputeRestoredPositionPx(
        (double left, double top, double width, double height) workAreaPx,
        (double left, double top, double width, double height) virtualScreenPx,
        double widthDiu,
        double heightDiu,
        double scaleX,
        double scaleY)
    {
        var (centeredLeftPx, centeredTopPx) = ComputeCenteredPositionPx(workAreaPx, widthDiu, heightDiu, scaleX, scaleY);

        var leftPx = ClampToVirtualScreen(centeredLeftPx, widthDiu * scaleX, virtualScreenPx.left,
                                          virtualScreenPx.width);
        var topPx = ClampToVirtualScreen(centeredTopPx, heightDiu * scaleY, virtualScreenPx.top,
                                         virtualScreenPx.height);
        return (leftPx, topPx);
    }

    internal static void PlaceAtPhysical(Window window, double leftPx, double topPx)
    {
        var hwnd = new WindowInteropHelper(window).EnsureHandle();
        PlaceAtPhysical(hwnd, leftPx, topPx);
    }

    internal static void PlaceAtPhysical(IntPtr hwnd, double leftPx, double topPx)
    {
        // Moves the window only: with SWP_NOSIZE the 0, 0 size arguments are ignored, and the Z
        // order and activation are left unchanged.
        const uint SWP_NOACTIVATE = 0x0010;
        const uint SWP_NOZORDER = 0x0004;
        const uint SWP_NOSIZE = 0x0001;
        const uint posFlags = SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE;

        var ok = SetWindowPos(hwnd, IntPtr.Zero,
                              (int)Math.Round(leftPx), (int)Math.Round(topPx),
                              0, 0, posFlags);
        if (!ok)
        {
            // SetLastError on the import makes GetLastWin32Error report the error code from this
            // call.
            log.Warn($"SetWindowPos({leftPx}, {topPx}) failed: {Marshal.GetLastWin32Error()}");
        }
    }

    /// <summary>
    /// Converts a monitor's DPI to a scale factor against the 96-DPI baseline, so 144 DPI gives
    /// 1.5. On a nonzero HRESULT it falls back to the given window's current DPI scale.
    /// </summary>
    internal static (double scaleX, double scaleY) GetScaleForMonitor(IntPtr hMonitor, Window fallbackDpiSource)
    {
        var hr = GetDpiForMonitor(hMonitor, 0, out var dx, out var dy);
        if (hr != 0)
        {
            log.Warn($"GetDpiForMonitor failed (0x{hr:X8}); using the window's current scale.");
            var fallback = VisualTreeHelper.GetDpi(fallbackDpiSource);
            return (fallback.DpiScaleX, fallback.DpiScaleY);
        }

        return (dx / 96.0, dy / 96.0);
    }

    /// <summary>
    /// Does the same conversion for the X axis only, and returns null instead of a fallback when
    /// the query fails.
    /// </summary>
    internal static double? TryGetMonitorScale(IntPtr hMonitor)
    {
        return GetDpiForMonitor(hMonitor, 0, out var dx, out _) != 0 ? null : dx / 96.0;
    }

    internal static IntPtr MonitorAtPoint(System.Drawing.Point point)
    {
        return MonitorFromPoint(new POINT { X = point.X, Y = point.Y }, 2 /* MONITOR_DEFAULTTONEAREST */);
    }

    /// <summary>
    /// If either saved dimension is not positive, both are replaced with 70% of the work area; each
    /// side is then capped at the virtual screen and raised to the minimum. Example: no saved size
    /// on a 1280 x 680 work area gives 896 x 476, and a saved 5000 x 300 on a 2560 x 1440 virtual
    /// screen gives 2560 x 400.
    /// </summary>
    internal static (double width, double height) ComputeRestoredSize(
        double savedWidth, double savedHeight,
        double workAreaWidth, double workAreaHeight,
        double virtualScreenWidth, double virtualScreenHeight)
    {
        var width = savedWidth;
        var height = savedHeight;

        if (width <= 0 || height <= 0)
        {
            width = 0.7 * workAreaWidth;
            height = 0.7 * workAreaHeight;
        }

        width = Math.Max(MinWindowWidthDiu, Math.Min(width, virtualScreenWidth));
        height = Math.Max(MinWindowHeightDiu, Math.Min(height, virtualScreenHeight));

        return (width, height);
    }

    internal static (double left, double top) ComputeCenteredPositionPx(
        (double left, double top, double width, double height) workAreaPx,
        double widthDiu,
        double heightDiu,
        double targetScaleX,
        double targetScaleY)
    {
        var desiredWidthPx = widthDiu * targetScaleX;
        var desiredHeightPx = heightDiu * targetScaleY;

        // A window wider or taller than the work area is pinned to the area's left or top edge
        // rather than centered at a negative offset.
        var left = desiredWidthPx >= workAreaPx.width
                       ? workAreaPx.left
                       : workAreaPx.left + (workAreaPx.width - desiredWidthPx) / 2;
        var top = desiredHeightPx >= workAreaPx.height
                      ? workAreaPx.top
                      : workAreaPx.top + (workAreaPx.height - desiredHeightPx) / 2;
        return (left, top);
    }

    internal static double ClampToVirtualScreen(double position, double size, double virtualOrigin,
                                                double virtualExtent)
    {
        // When the window is at least as large as the virtual extent, maxAllowed is not above the
        // origin, so the window is pinned to the origin; otherwise Math.Clamp applies. Example:
        // origin -1920, extent 3840 and size 1500 give maxAllowed 420, so position 500 becomes
        // 420.
        var maxAllowed = virtualOrigin + virtualExtent - size;
        return maxAllowed <= virtualOrigin ? virtualOrigin : Math.Clamp(position, virtualOrigin, maxAllowed);
    }

    public static void SaveGeometry(Window window, Action<string> setState, Action<int> setWidth,
        Action<int> setHeight)
    {
        SaveGeometry(window.WindowState == WindowState.Minimized, window.WindowState == WindowState.Maximized,
                     window.Width, window.Height, setState, setWidth, setHeight);
    }

    internal static void SaveGeometry(bool minimized, bool maximized, double width, double height,
                                      Action<string> setState, Action<int> setWidth, Action<int> setHeight)
    {
        // Exceptions from the setters are discarded without logging, so callers never see a failed
        // save.
        try
        {
            // Nothing is written for a minimized window, so the values from the last normal or
            // maximized save remain.
            if (minimized)
            {
                return;
            }

            setState(maximized ? "Maximized" : "Normal");
            // Only a normal window stores its size; a maximized one keeps the stored normal-state
            // size. The int cast truncates, so 1023.7 becomes 1023.
            if (!maximized)
            {
                setWidth((int)width);
                setHeight((int)height);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Divides the pixel work area of the window's monitor by the window's DPI scale; for example,
    /// 1920 px wide at scale 1.25 gives 1536 DIU.
    /// </summary>
    internal static (double left, double top, double width, double height) GetMonitorWorkingAreaInDiu(Window window)
    {
        var interopHelper = new WindowInteropHelper(window);
        var monitorScreen = WinForms.Screen.FromHandle(interopHelper.Handle);
        var dpiScale = VisualTreeHelper.GetDpi(window);
        var workArea = monitorScreen.WorkingArea;
        return (workArea.Left / dpiScale.DpiScaleX, workArea.Top / dpiScale.DpiScaleY,
                workArea.Width / dpiScale.DpiScaleX, workArea.Height / dpiScale.DpiScaleY);
    }

    /// <summary>
    /// Does the same conversion for the bounding rectangle of all monitors, using the window's own
    /// scale on every axis.
    /// </summary>
    internal static (double left, double top, double width, double height) GetVirtualScreenInDiu(Window window)
    {
        var virtualBounds = WinForms.SystemInformation.VirtualScreen;
        var dpiScale = VisualTreeHelper.GetDpi(window);
        return (virtualBounds.Left / dpiScale.DpiScaleX, virtualBounds.Top / dpiScale.DpiScaleY,
                virtualBounds.Width / dpiScale.DpiScaleX, virtualBounds.Height / dpiScale.DpiScaleY);
    }

    /// <summary>
    /// The sequential layout of two ints matches the Win32 POINT passed by value to
    /// MonitorFromPoint.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct POINT
    {
        public int X;
        public int Y;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y,
                                            int cx, int cy, uint uFlags);

    [DllImport("user32.dll")]
    private static extern IntPtr MonitorFromPoint(POINT pt, uint dwFlags);

    [DllImport("shcore.dll")]
    private static extern int GetDpiForMonitor(IntPtr hmonitor, int dpiType, out uint dpiX, out uint dpiY);

    /// <summary>
    /// The compare selector and main window wrappers bind the generic helpers to their
    /// FeatureConfigurationRegistry settings, which the lambdas read and write at call time.
    /// </summary>
    public static bool HasSavedCompareSelectorWindowGeometry() =>
            HasSavedGeometry(
                () => FeatureConfigurationRegistry.CompareSelectorWindowState.Value,
                () => FeatureConfigurationRegistry.CompareSelectorWindowWidth.Value,
                () => FeatureConfigurationRegistry.CompareSelectorWindowHeight.Value);

    public static void ApplyCompareSelectorWindowGeometry(Window window) =>
            ApplySavedGeometry(window,
                () => FeatureConfigurationRegistry.CompareSelectorWindowRememberMaximized.Value,
                () => FeatureConfigurationRegistry.CompareSelectorWindowState.Value,
                () => FeatureConfigurationRegistry.CompareSelectorWindowWidth.Value,
                () => FeatureConfigurationRegistry.CompareSelectorWindowHeight.Value);

    public static void SaveCompareSelectorWindowGeometry(Window window) =>
            SaveGeometry(window,
                v => FeatureConfigurationRegistry.CompareSelectorWindowState.Value = v,
                v => FeatureConfigurationRegistry.CompareSelectorWindowWidth.Value = v,
                v => FeatureConfigurationRegistry.CompareSelectorWindowHeight.Value = v);

    public static bool HasSavedMainWindowGeometry() =>
            HasSavedGeometry(
                () => FeatureConfigurationRegistry.MainWindowState.Value,
                () => FeatureConfigurationRegistry.MainWindowWidth.Value,
                () => FeatureConfigurationRegistry.MainWindowHeight.Value);

    public static void ApplyMainWindowGeometry(Window window) =>
            ApplySavedGeometry(window,
                () => FeatureConfigurationRegistry.MainWindowRememberMaximized.Value,
                () => FeatureConfigurationRegistry.MainWindowState.Value,
                () => FeatureConfigurationRegistry.MainWindowWidth.Value,
                () => FeatureConfigurationRegistry.MainWindowHeight.Value);

    public static void SaveMainWindowGeometry(Window window) =>
            SaveGeometry(window,
                v => FeatureConfigurationRegistry.MainWindowState.Value = v,
                v => FeatureConfigurationRegistry.MainWindowWidth.Value = v,
                v => FeatureConfigurationRegistry.MainWindowHeight.Value = v);

    /// <summary>
    /// The stored normal-state size of the main window in DIU; 0 when none is stored.
    /// </summary>
    public static (double width, double height) ReadSavedMainWindowSize() =>
            (FeatureConfigurationRegistry.MainWindowWidth.Value,
             FeatureConfigurationRegistry.MainWindowHeight.Value);

    /// <summary>
    /// Sizes and places the window as for restored geometry; a size of 0 takes the default size.
    /// </summary>
    public static void ApplyMainWindowSize(Window window, (double width, double height) size) =>
            ApplyRestoredGeometry(window, size.width, size.height);

    /// <summary>
    /// The default size (70% of the work area) at the restored position, ignoring any saved size.
    /// </summary>
    public static void ApplyDefaultSize(Window window)
    {
        // Passing 0 for both sides selects the 70% default branch of ComputeRestoredSize.
        ApplyRestoredGeometry(window, 0, 0);
        window.WindowStartupLocation = WindowStartupLocation.Manual;
    }
}
