using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.Configuration;
using Lornetec.Settings;

namespace Lornetec.CompareTool.Shell
{
    /// <summary>
    /// Size and placement of the shell windows: the primary shell remembers its size in the main
    /// window settings; other windows open at a default size on the screen under the mouse cursor.
    /// The sizing rules are those of <see cref="WindowGeometryHelper"/>.
    /// </summary>
    internal static class ShellGeometry
    {
        /// <summary>
        /// Only the primary shell saves, and not while a drag is moving the window.
        /// </summary>
        public static bool ShouldPersist(bool isPrimaryShell, bool movingWindow) => isPrimaryShell && !movingWindow;

        /// <summary>
        /// Stores the window's state and, when it is in the normal state, its size.
        /// </summary>
        public static void SaveGeometry(Window window)
        {
            WindowGeometryHelper.SaveGeometry(
                window.WindowState == WindowState.Minimized,
                window.WindowState is WindowState.Maximized or WindowState.FullScreen,
                window.ClientSize.Width,
                window.ClientSize.Height,
                v => FeatureConfigurationRegistry.MainWindowState.Value = v,
                v => FeatureConfigurationRegistry.MainWindowWidth.Value = v,
                v => FeatureConfigurationRegistry.MainWindowHeight.Value = v);
        }

        /// <summary>
        /// The remembered normal-state size, or null when none is stored (0 stands for none).
        /// </summary>
        public static Size? ReadSavedSize()
        {
            int width = FeatureConfigurationRegistry.MainWindowWidth.Value;
            int height = FeatureConfigurationRegistry.MainWindowHeight.Value;
            return width > 0 && height > 0 ? new Size(width, height) : null;
        }

        /// <summary>
        /// Gives the window <paramref name="size"/>, kept within the screen and above the minimum size;
        /// centred on <paramref name="screen"/> when one is given, or on its screen when it is not shown yet.
        /// Without a size the default size applies.
        /// </summary>
        public static void ApplySize(Window window, Size? size, Screen? screen)
        {
            Screen? target = screen ?? window.Screens.ScreenFromWindow(window) ?? window.Screens.Primary;

            if (size is not { } requested)
            {
                ApplyDefaultSize(window, target);
                return;
            }

            Place(window, requested.Width, requested.Height, target, center: screen is not null || !window.IsVisible);
        }

        /// <summary>
        /// Gives the window 70% of the screen's working area (at least the minimum size), centred on it.
        /// </summary>
        public static void ApplyDefaultSize(Window window, Screen? screen)
        {
            Screen? target = screen ?? window.Screens.Primary;
            Place(window, 0, 0, target, center: true);
        }

        /// <summary>
        /// The screen the mouse cursor is on, or null when it cannot be told.
        /// </summary>
        public static Screen? CursorScreen(Window window)
        {
            return ShellPlacement.TryCursorPosition(out System.Drawing.Point point)
                ? window.Screens.ScreenFromPoint(new PixelPoint(point.X, point.Y))
                : null;
        }

        /// <summary>
        /// Converts a size in device-independent units to whole physical pixels at <paramref name="scaling"/>.
        /// </summary>
        public static System.Drawing.Size ToPhysicalPixels(double width, double height, double scaling)
        {
            return new System.Drawing.Size(
                (int)Math.Round(width * scaling, MidpointRounding.AwayFromZero),
                (int)Math.Round(height * scaling, MidpointRounding.AwayFromZero));
        }

        // Sizes follow WindowGeometryHelper.ComputeRestoredSize: no size (0) means 70% of the working
        // area, then the size is capped at the screen and raised to the minimum.
        private static void Place(Window window, double width, double height, Screen? screen, bool center)
        {
            if (screen is null)
            {
                window.Width = Math.Max(WindowGeometryHelper.MinWindowWidthDiu, width);
                window.Height = Math.Max(WindowGeometryHelper.MinWindowHeightDiu, height);
                return;
            }

            PixelRect area = screen.WorkingArea;
            double scaling = screen.Scaling;
            double areaWidth = area.Width / scaling;
            double areaHeight = area.Height / scaling;
            (double w, double h) = WindowGeometryHelper.ComputeRestoredSize(
                width, height, areaWidth, areaHeight, areaWidth, areaHeight);

            window.Width = w;
            window.Height = h;

            if (!center)
            {
                return;
            }

            (double left, double top) = WindowGeometryHelper.ComputeCenteredPositionPx(
                (area.X, area.Y, area.Width, area.Height), w, h, scaling, scaling);
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Position = new PixelPoint((int)left, (int)top);
        }
    }
}
