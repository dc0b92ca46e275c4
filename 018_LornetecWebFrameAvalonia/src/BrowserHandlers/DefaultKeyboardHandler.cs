using System;
using Xilium.CefGlue;

namespace Lornetec.WebFrame.Avalonia.BrowserHandlers;

/// <summary>
/// Browser keyboard handler for the Avalonia host. Optionally fires a
/// <see cref="KeyHandler"/> on every key-up, then handles the devtools shortcuts.
/// </summary>
public class DefaultKeyboardHandler : CefKeyboardHandler
{
    // Win32 virtual-key codes.
    private const int VkF11 = 0x7A; // 122
    private const int VkF12 = 0x7B; // 123

    private readonly Action? _toggleDevtools;
    private readonly Action? _showBrowserDevTools;
    private readonly KeyHandler? _onKeyUp;

    /// <summary>
    /// All arguments are optional. A missing action still consumes its shortcut below.
    /// </summary>
    public DefaultKeyboardHandler(Action? toggleDevtools = null, Action? showBrowserDevTools = null, KeyHandler? onKeyUp = null)
    {
        _toggleDevtools = toggleDevtools;
        _showBrowserDevTools = showBrowserDevTools;
        _onKeyUp = onKeyUp;
    }

    /// <summary>
    /// Called for all key events; only key-up events are handled.
    /// </summary>
    /// <returns>
    /// Return true if the event was handled and should not propagate
    /// further. False invokes Cef's default behaviour.
    /// </returns>
    protected override bool OnKeyEvent(CefBrowser browser, CefKeyEvent keyEvent, IntPtr osEvent)
    {
        // Key-down and char events pass straight to CEF, so shortcuts fire on release.
        if (keyEvent.EventType != CefKeyEventType.KeyUp)
        {
            return false;
        }

        var ctrl = ((uint)keyEvent.Modifiers & (uint)CefEventFlags.ControlDown) != 0;
        var alt = ((uint)keyEvent.Modifiers & (uint)CefEventFlags.AltDown) != 0;
        var shift = ((uint)keyEvent.Modifiers & (uint)CefEventFlags.ShiftDown) != 0;

        // App shortcuts get first refusal — consumed keys stop here.
        if (_onKeyUp?.Invoke(keyEvent.WindowsKeyCode, ctrl, alt, shift) == true)
        {
            return true;
        }

        // Ctrl+Alt+Shift+F11 toggles the app's devtools and Ctrl+Alt+Shift+F12 shows the
        // browser's. Any other F11 or F12 combination falls through to CEF.
        if (ctrl && alt && shift)
        {
            if (keyEvent.WindowsKeyCode == VkF11)
            {
                _toggleDevtools?.Invoke();
                return true;
            }
            if (keyEvent.WindowsKeyCode == VkF12)
            {
                _showBrowserDevTools?.Invoke();
                return true;
            }
        }

        return false;
    }
}
