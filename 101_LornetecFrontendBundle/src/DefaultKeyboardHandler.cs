using System;
using CefSharp;
using Lornetec.WPF;

namespace Lornetec.FrontendBundle;

// without providing an IKeyboardHandler, CefSharp do use some hard-coded key-bindings
// https://github.com/chromiumembedded/cef/blob/d241a45f6aa45b56c9f91574ef501fba942efd06/libcef/browser/chrome_keyboard_handler.cc#L35
// currently, the only way to disable them is to listen and consume them in OnKeyEvent or OnPreKeyEvent
// https://github.com/cefsharp/CefSharp/blob/1aa78fc9c03acdb8123c518aab524e3bc8eb7f01/CefSharp/OffScreen/ChromiumWebBrowser.cs#L1528
// the latest CEF may have a new way to disable the hard-coded key-bindings
// https://bitbucket.org/chromiumembedded/cef/commits/f2d180a7cf3a3edb8519b005c641cee378798ba0
// https://chromiumembedded.github.io/cef/api-diff/#_113. if we begin disabling all the hard-coded
// key-bindings, we likely have to do something similar to expose the opportunity to assign
// alternative key-bindings.
internal class DefaultKeyboardHandler : IKeyboardHandler
{
    /// <summary>
    /// Both callbacks are optional. When one is null, its key combination is still matched but does
    /// nothing.
    /// </summary>
    public DefaultKeyboardHandler(SafeCommand? toggleDevtools = null, Action? showBrowserDevTools = null)
    {
        _toggleDevtools = toggleDevtools;
        _showBrowserDevTools = showBrowserDevTools;
    }

    public bool OnKeyEvent(
        IWebBrowser chromiumWebBrowser,
        IBrowser browser,
        KeyType type,
        int windowsKeyCode,
        int nativeKeyCode,
        CefEventFlags modifiers,
        bool isSystemKey
    )
    {
        // Windows virtual-key codes for F11 (0x7A) and F12 (0x7B), compared against windowsKeyCode
        // rather than nativeKeyCode.
        const int F11 = 122;
        const int F12 = 123; // DevTools
        bool ControlKey = (modifiers & CefEventFlags.ControlDown) != 0;
        bool ShiftKey = (modifiers & CefEventFlags.ShiftDown) != 0;
        bool AltKey = (modifiers & CefEventFlags.AltDown) != 0;

        // Acting only on key release fires each shortcut once per press, even when key-down
        // auto-repeats while the keys are held.
        if (type == KeyType.KeyUp)
        {
            // All three modifiers must be held, so plain F11 or F12 with fewer modifiers does not
            // match.
            if (F11 == windowsKeyCode && ControlKey && ShiftKey && AltKey)
            {
                _toggleDevtools?.Execute(null);
                // Returning true marks the key-up as handled, so the browser does not process it.
                return true;
            }
            if (F12 == windowsKeyCode && ControlKey && ShiftKey && AltKey)
            {
                _showBrowserDevTools?.Invoke();
            }
        }
        return false;
    }

    public bool OnPreKeyEvent(
        IWebBrowser chromiumWebBrowser,
        IBrowser browser,
        KeyType type,
        int windowsKeyCode,
        int nativeKeyCode,
        CefEventFlags modifiers,
        bool isSystemKey,
        ref bool isKeyboardShortcut
    )
    {
        // Returning false lets every key continue to OnKeyEvent and the browser, and leaves
        // isKeyboardShortcut unchanged.
        return false;
    }

    private SafeCommand? _toggleDevtools;
    private Action? _showBrowserDevTools;
}
