/*
 * Writes one debug line listing the form's handle, its immediate parent and its top-level root,
 * the host's presentation-source handle, the WPF window's handle, and the host's size in
 * device-independent units. A value that cannot be resolved is logged as zero. Any exception
 * becomes a warning instead of propagating, so a failure here never interrupts the calling
 * refresh.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Form = System.Windows.Forms.Form;
using log4net;

namespace Lornetec.CompareTool.SettingsUi.Settings.Helpers
{
    internal static class WindowHandleUtils
    {
        /// <summary>
        /// GetAncestor with this flag returns the top-level window by walking the parent chain.
        /// </summary>
        private const uint GA_ROOT = 2;

        [DllImport("user32.dll")] static extern IntPtr GetParent(IntPtr hWnd);
        [DllImport("user32.dll")] static extern IntPtr GetAncestor(IntPtr hWnd, uint flags);

        public static void LogHwndChain(string when, ILog log, Form form, ClippingWindowsFormsHost winFormsHost, Window window)
        {
            try
            {
                var formHwnd = form?.Handle ?? IntPtr.Zero;
                var formParent = formHwnd != IntPtr.Zero ? GetParent(formHwnd) : IntPtr.Zero;
                var formRoot = formHwnd != IntPtr.Zero ? GetAncestor(formHwnd, GA_ROOT) : IntPtr.Zero;
                var hostHwnd = (PresentationSource.FromVisual(winFormsHost) as HwndSource)?.Handle ?? IntPtr.Zero;
                var windowHwnd = window != null ? new System.Windows.Interop.WindowInteropHelper(window).Handle : IntPtr.Zero;
                log.Debug($"HWND[{when}]: form=0x{formHwnd.ToInt64():x} formParent=0x{formParent.ToInt64():x} " +
                         $"formRoot=0x{formRoot.ToInt64():x} hostSource=0x{hostHwnd.ToInt64():x} " +
                         $"window=0x{windowHwnd.ToInt64():x} size={winFormsHost.ActualWidth}x{winFormsHost.ActualHeight}");
            }
            catch (Exception ex)
            {
                log.Warn($"HWND[{when}] log failed: {ex.Message}");
            }
        }
    }
}
