using System;
using Avalonia.Controls;

namespace Lornetec.CompareTool.Shell
{
    /// <summary>
    /// What the chrome needs from the window without knowing it's a window: read its state, drive
    /// minimize/maximize/close.
    /// </summary>
    internal sealed record ShellWindowActions(
        Func<WindowState> ReadState,
        Action Minimize,
        Action ToggleMaxRestore,
        Action Close);
}
