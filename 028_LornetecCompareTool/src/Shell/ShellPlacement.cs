using System.Drawing;
using System.Runtime.InteropServices;

namespace Lornetec.CompareTool.Shell;

/// <summary>
/// Where a launch puts its startup splash and first window, decided before any window exists
/// (physical pixels, no UI framework needed).
/// </summary>
public static class ShellPlacement
{
    /// <summary>The target of the current launch, pinned once at startup.</summary>
    public static readonly LaunchTarget Launch = new();

    /// <summary>
    /// A launch without a (readable) remembered window opens on the primary monitor; with one, it
    /// opens on the monitor the user is working on, the one under the mouse cursor.
    /// </summary>
    public static ShellScreen ScreenFor(bool hasSavedGeometry) =>
        hasSavedGeometry ? ShellScreen.Cursor : ShellScreen.Primary;

    /// <summary>The mouse cursor's position in physical pixels; the origin when it cannot be read.</summary>
    public static Point CursorPosition() =>
        TryCursorPosition(out Point position) ? position : Point.Empty;

    /// <summary>The mouse cursor's position in physical pixels; false when it cannot be read.</summary>
    internal static bool TryCursorPosition(out Point position)
    {
        bool read = GetCursorPos(out POINT point);
        position = new Point(point.X, point.Y);
        return read;
    }

    /// <summary>Whether the main window's size is remembered; throws when the settings cannot be read.</summary>
    public static bool HasSavedGeometry() => ShellGeometry.ReadSavedSize() is not null;

    /// <summary>Holds the launch's target so the first window can go where the splash was shown.</summary>
    public sealed class LaunchTarget
    {
        private ShellTarget? _target;

        /// <summary>The pinned target; null until <see cref="Pin"/> ran.</summary>
        public ShellTarget? Target => _target;

        /// <summary>Records the launch's target; the last call wins.</summary>
        public void Pin(ShellTarget target) => _target = target;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT
    {
        public int X;
        public int Y;
    }

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetCursorPos(out POINT point);
}
