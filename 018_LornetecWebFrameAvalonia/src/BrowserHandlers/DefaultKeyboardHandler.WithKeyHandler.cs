using System;
using Xilium.CefGlue;

namespace Lornetec.WebFrame.Avalonia.BrowserHandlers
{
    /// <summary>Keyboard hook; returns true when the key was handled.</summary>
    public delegate bool KeyHandler(int windowsKeyCode, bool ctrl, bool alt, bool shift);

    /// <summary>
    /// Default keyboard handler. <c>OnKeyEvent</c> fires for CEF default-dispatch and
    /// DevTools-consumed keys but not for modifier combos pre-consumed by Avalonia, so
    /// DevTools-toggle / log-capture shortcuts are detected here regardless of focus.
    /// </summary>
    public class DefaultKeyboardHandler : CefKeyboardHandler
    {
        // Windows virtual-key codes - stable across platforms CEF targets, so the shortcut
        // matches on compare-to-constant instead of duplicating platform-specific lookup.
        private const int VkF11 = 0x7A;
        private const int VkF12 = 0x7B;

        private readonly Action? _toggleDevtools;
        private readonly Action? _showBrowserDevTools;
        private readonly KeyHandler? _onKeyUp;

        public DefaultKeyboardHandler(Action? toggleDevtools = null, Action? showBrowserDevTools = null, KeyHandler? onKeyUp = null)
        {
            _toggleDevtools = toggleDevtools;
            _showBrowserDevTools = showBrowserDevTools;
            _onKeyUp = onKeyUp;
        }

        protected override bool OnKeyEvent(CefBrowser browser, CefKeyEvent keyEvent, IntPtr osEvent)
        {
            // Only key-up is inspected, so key-down and char events still reach the page
            // untouched.
            if (keyEvent.EventType != CefKeyEventType.KeyUp)
                return false;

            var ctrl = (keyEvent.Modifiers & CefEventFlags.ControlDown) != 0;
            var alt = (keyEvent.Modifiers & CefEventFlags.AltDown) != 0;
            var shift = (keyEvent.Modifiers & CefEventFlags.ShiftDown) != 0;

            // Fire onKeyUp first so a host's log-capture callback sees every key;
            // it reports handled-state so e.g. "clear" consumes F3.
            if (_onKeyUp != null && _onKeyUp(keyEvent.WindowsKeyCode, ctrl, alt, shift))
                return true;

            // Ctrl+Alt+Shift+F11 toggles host devtools; Ctrl+Alt+Shift+F12 opens browser devtools.
            if (ctrl && alt && shift)
            {
                if (keyEvent.WindowsKeyCode == VkF11)
                {
                    _toggleDevtools?.Invoke();
                    return true;
                }
                if (keyEvent.WindowsKeyCode == VkF12)
                {
                    // Returns true even with no callback, so the shortcut is consumed either way.
                    _showBrowserDevTools?.Invoke();
                    return true;
                }
            }

            return false;
        }
    }
}
