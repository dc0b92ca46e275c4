using System;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace Lornetec.CompareTool.Shell
{
    /// <summary>
    /// The shell window's own chrome and its dealings with the native (Win32) child windows that
    /// host tab content: focus hand-back, presses into the content, window dragging and caption buttons.
    /// </summary>
    internal static class ShellChrome
    {
        private const uint WmParentNotify = 0x0210;
        private const int WmLButtonDown = 0x0201;
        private const int WmRButtonDown = 0x0204;
        private const int WmMButtonDown = 0x0207;
        private const int WmXButtonDown = 0x020B;

        /// <summary>The width of the window frame drawn around a normal (not maximized) window.</summary>
        private const double FrameWidth = 1;

        /// <summary>
        /// The margins of the chrome (title bar and tabs) and of the tab content for a window state:
        /// a normal window keeps its content inside the frame; a maximized or full-screen window has
        /// no frame, so both fill the window. Null for a minimized window, whose chrome is not shown.
        /// </summary>
        public static (Thickness Frame, Thickness Content)? InsetsFor(WindowState state) =>
            state switch
            {
                WindowState.Normal => (new Thickness(0), new Thickness(FrameWidth, 0, FrameWidth, FrameWidth)),
                WindowState.Maximized or WindowState.FullScreen => (new Thickness(0), new Thickness(0)),
                _ => null,
            };

        /// <summary>
        /// When the Win32 focus sits in a native child of the window, gives it back to the window
        /// itself so Avalonia's own controls (menus, title editor) receive the keyboard.
        /// </summary>
        public static void TakeFocusFromNativeChild(Window window)
        {
            IntPtr hwnd = Hwnd(window);
            IntPtr focused = GetFocus();

            if (hwnd != IntPtr.Zero && focused != IntPtr.Zero && focused != hwnd && IsChild(hwnd, focused))
            {
                SetFocus(hwnd);
            }
        }

        /// <summary>Whether the Win32 focus is on the window or inside one of its child windows.</summary>
        public static bool HasWin32Focus(Window window)
        {
            IntPtr hwnd = Hwnd(window);
            IntPtr focused = GetFocus();

            return hwnd != IntPtr.Zero && focused != IntPtr.Zero && (focused == hwnd || IsChild(hwnd, focused));
        }

        /// <summary>
        /// Whether a message seen by the top-level window reports a mouse press inside one of its
        /// child windows: Windows tells the parent with WM_PARENTNOTIFY carrying the button message.
        /// </summary>
        public static bool IsPressInNativeChild(uint msg, IntPtr wParam)
        {
            if (msg != WmParentNotify)
            {
                return false;
            }

            int eventMessage = (int)(wParam.ToInt64() & 0xFFFF);
            return eventMessage is WmLButtonDown or WmRButtonDown or WmMButtonDown or WmXButtonDown;
        }

        /// <summary>
        /// A single press on the drag area moves the window; the second press of a double click is
        /// left to the double-tap (maximize) handler, and a full-screen window does not move.
        /// </summary>
        public static bool ShouldBeginMoveDrag(PointerPressedEventArgs e, Window window) =>
            e.ClickCount < 2 && window.WindowState != WindowState.FullScreen;

        /// <summary>Whether a routed event was raised by an element of this window.</summary>
        public static bool OriginatesIn(Window window, RoutedEventArgs e) =>
            e.Source is Visual visual && ReferenceEquals(TopLevel.GetTopLevel(visual), window);

        /// <summary>A caption (minimize, maximize, close) button that does not take the focus from the content.</summary>
        public static Button CreateCaptionButton(string name, EventHandler<RoutedEventArgs> click)
        {
            var button = new Button
            {
                Name = name,
                Focusable = false,
            };

            AutomationProperties.SetName(button, name);
            button.Click += click;
            return button;
        }

        private static IntPtr Hwnd(Window window) => window.TryGetPlatformHandle()?.Handle ?? IntPtr.Zero;

        [DllImport("user32.dll")]
        private static extern IntPtr GetFocus();

        [DllImport("user32.dll")]
        private static extern IntPtr SetFocus(IntPtr hwnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsChild(IntPtr parent, IntPtr child);
    }
}
