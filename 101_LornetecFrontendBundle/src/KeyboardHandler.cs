/*
 * Watches key releases in the browser for two Ctrl+Alt+Shift debug shortcuts. With F11 it runs the
 * optional debug output command, and with F12 it calls the optional debugging-window toggle.
 * Either action may be omitted, and every other key is left to normal handling.
 */
using System;
using CefSharp;
using Lornetec.WPF;

namespace Lornetec.FrontendBundle
{
    class KeyboardHandler : IKeyboardHandler
    {
        readonly SafeCommand _svgDebugOutputCommand;
        private Action _fnToggleDebuggingWindow;

        public KeyboardHandler(SafeCommand svgDebugOutputCommand = null, Action fnToggleDebuggingWindow = null)
        {
            _svgDebugOutputCommand = svgDebugOutputCommand;
            _fnToggleDebuggingWindow = fnToggleDebuggingWindow;
        }

        public bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers,
            bool isSystemKey)
        {
            // Key presses and character events are ignored, so each shortcut fires once, on
            // release.
            if (type != KeyType.KeyUp)
            {
                return false;
            }

            const int VK_F11 = 0x7a;
            const int VK_F12 = 0x7b;

            /**
             * Ctrl+Alt+Shift+F11
             */
            if (windowsKeyCode == VK_F11 && modifiers.HasFlag(CefEventFlags.ControlDown) && modifiers.HasFlag(CefEventFlags.AltDown) && modifiers.HasFlag(CefEventFlags.ShiftDown))
            {
                _svgDebugOutputCommand?.Execute(null);
                // Returning true marks the F11 shortcut as handled.
                return true;
            }

            if (windowsKeyCode == VK_F12 && modifiers.HasFlag(CefEventFlags.ControlDown) && modifiers.HasFlag(CefEventFlags.AltDown) && modifiers.HasFlag(CefEventFlags.ShiftDown))
            {
                _fnToggleDebuggingWindow?.Invoke();
            }
            // The F12 branch falls through to this line, so after toggling, the key event is still
            // reported as unhandled, like every other key.
            return false;
        }

        public bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers,
            bool isSystemKey, ref bool isKeyboardShortcut)
        {
            return false;
        }
    }
}
