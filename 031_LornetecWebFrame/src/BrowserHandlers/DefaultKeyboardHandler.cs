using System.Collections.Generic;
using System.Windows.Forms;
using CefSharp;
using Lornetec.WebFrame;
using Lornetec.WPF;

namespace Lornetec.WebFrame.BrowserHandlers;

/// <summary>
/// Keyboard handler that passes key-up events to an optional key handler and wires
/// the devtools hotkeys: Ctrl+Alt+Shift+F11 toggles devtools, Ctrl+Alt+Shift+F12
/// shows the browser devtools. All other keys go on to the browser.
/// </summary>
public class DefaultKeyboardHandler : IKeyboardHandler
{
    private readonly SafeCommand toggleDevtools;

    private readonly System.Action showBrowserDevTools;

    private readonly KeyHandler handleKey;

    // Modifiers recorded at RawKeyDown, keyed by key code, so the matching KeyUp can
    // report the modifiers held when the key went down and whether that down was seen.
    private readonly Dictionary<int, CefEventFlags> _keyEventsByCode = new();

    public DefaultKeyboardHandler(SafeCommand toggleDevtools = null, System.Action showBrowserDevTools = null, KeyHandler onKeyUp = null)
    {
        this.toggleDevtools = toggleDevtools;
        this.showBrowserDevTools = showBrowserDevTools;
        this.handleKey = onKeyUp;
    }

    public bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
    {
        // Record the modifiers of each non-repeat RawKeyDown.
        if (type == KeyType.RawKeyDown && (modifiers & CefEventFlags.IsRepeat) == 0)
        {
            // A repeat keydown does not overwrite the modifiers from the first press.
            _keyEventsByCode[windowsKeyCode] = modifiers;
        }

        if (type == KeyType.KeyUp)
        {
            // Removing the entry keeps the map from growing and pairs each KeyUp with at most one
            // KeyDown.
            var matchedKeyDown = _keyEventsByCode.Remove(windowsKeyCode, out var recordedModifiers);
            if (matchedKeyDown)
            {
                // Uses the modifiers held at key-down, so releasing Ctrl before F11 still matches
                // Ctrl+Alt+Shift+F11.
                modifiers = recordedModifiers;
            }

            var controlKey = (modifiers & CefEventFlags.ControlDown) != 0;
            var altKey = (modifiers & CefEventFlags.AltDown) != 0;
            var shiftKey = (modifiers & CefEventFlags.ShiftDown) != 0;

            // Let the key handler decide first.
            if (handleKey?.Invoke((Keys)windowsKeyCode, controlKey, altKey, shiftKey, matchedKeyDown) == true)
            {
                return true;
            }

            // 0x7B and 0x7A are the Windows virtual-key codes for F12 and F11.
            var isF12 = windowsKeyCode == 0x7B;
            var isF11 = windowsKeyCode == 0x7A;
            var hasCtrlShiftAlt = controlKey && shiftKey && altKey;

            if (isF11 && hasCtrlShiftAlt)
            {
                toggleDevtools?.Execute(null);
                return true;
            }

            if (isF12 && hasCtrlShiftAlt)
            {
                showBrowserDevTools?.Invoke();
                return true;
            }
        }

        // Key-downs and unhandled key-ups always pass through to the browser.
        return false;
    }

    public bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
    {
        return false;
    }
}
