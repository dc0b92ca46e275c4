namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>
/// What <see cref="TabsControl.TryDockTab"/> did with a tab the platform returned:
/// <see cref="Docked"/> says whether it landed, and
/// <see cref="CloseSourceWindow"/> is the answer about the tab's own window — the
/// caller closes it only on <c>true</c>.
/// </summary>
/// <param name="Docked">Whether the tab landed.</param>
/// <param name="CloseSourceWindow">Whether the tab's own window is now empty and the caller should close it.</param>
internal readonly record struct DockResult(bool Docked, bool CloseSourceWindow);
