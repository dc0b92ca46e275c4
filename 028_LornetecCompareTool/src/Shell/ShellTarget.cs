namespace Lornetec.CompareTool.Shell;

/// <summary>
/// Where a launch puts its first window (and the startup splash before it): the screen to use and
/// the mouse cursor's position, in physical pixels, when the launch began.
/// </summary>
public sealed record ShellTarget(ShellScreen Screen, System.Drawing.Point Cursor);
