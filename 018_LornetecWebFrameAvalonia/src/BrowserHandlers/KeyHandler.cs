namespace Lornetec.WebFrame.Avalonia.BrowserHandlers;

/// <summary>
/// Called for every key-up event inside the bundle webview, before the host's own
/// devtools shortcuts get a look. Return true to consume the key, so the host's
/// defaults see nothing of it and the app owns its own shortcut handling.
/// </summary>
/// <param name="windowsKeyCode">The key's Windows virtual-key code.</param>
/// <param name="ctrl">Control was held.</param>
/// <param name="alt">Alt was held.</param>
/// <param name="shift">Shift was held.</param>
public delegate bool KeyHandler(int windowsKeyCode, bool ctrl, bool alt, bool shift);
