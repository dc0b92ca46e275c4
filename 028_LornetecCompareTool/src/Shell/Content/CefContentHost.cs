using System;
using CefSharp;
using CefSharp.WinForms;
using ElraVan.Hosting.Avalonia;
using Lornetec.WebFrame;
using log4net;

namespace Lornetec.CompareTool.Shell.Content;

/// <summary>Wires a CefSharp browser form into its <see cref="WinFormsHwndHost"/> and routes its key events.</summary>
internal static class CefContentHost
{
    /// <summary>
    /// Creates the host for a form. When the form carries a browser, focus and window-handle lookups go to it.
    /// </summary>
    public static WinFormsHwndHost Create(
        string name,
        System.Windows.Forms.Control? form,
        Action<string> log,
        Action<string, Exception> logError)
    {
        // Any form that is not a browser form, or has no browser, gets a plain host with no handle
        // or focus overrides.
        var browser = (form as ApplicationBrowserForm)?.Browser;
        if (browser != null)
        {
            // The lambdas capture the browser, so each lookup asks CEF at call time rather than
            // caching a handle that may not exist yet.
            return new WinFormsHwndHost(name, form, log, logError, () => Handle(browser, name, logError), () => Focus(browser));
        }

        return new WinFormsHwndHost(name, form, log, logError, null, null);
    }

    /// <summary>Whether the form or one of its children has the focus.</summary>
    public static bool ContainsFocus(System.Windows.Forms.Control? form)
    {
        // A null form counts as not focused.
        return form?.ContainsFocus ?? false;
    }

    /// <summary>
    /// Forwards a raw key event to the browser, with its modifier mask coming from the caller.
    /// </summary>
    /// <remarks>
    /// Swallows its own failures and reports them as "not forwarded".
    /// </remarks>
    public static bool ForwardKey(IWebFrameHost host, System.Windows.Forms.Keys key, bool ctrl, bool alt, bool shift, KeyEventType type, ILog log)
    {
        try
        {
            // Any missing link in the form, browser or host chain means the key is reported as not
            // forwarded.
            var browserHost = (host.Form as ApplicationBrowserForm)?.Browser?.GetBrowser()?.GetHost();
            if (browserHost == null)
            {
                return false;
            }

            // Only the Windows key code is sent; the native code is zero and modifiers come from
            // the caller's flags, not the live keyboard state.
            browserHost.SendKeyEvent(new KeyEvent
            {
                WindowsKeyCode = (int)key,
                NativeKeyCode = 0,
                Type = type,
                Modifiers = Modifiers(ctrl, alt, shift),
            });
            return true;
        }
        catch (Exception ex)
        {
            log.Debug($"Failed to forward key event to CefSharp: {ex.Message}");
            return false;
        }
    }

    private static CefEventFlags Modifiers(bool ctrl, bool alt, bool shift)
    {
        var flags = CefEventFlags.None;
        if (ctrl) flags |= CefEventFlags.ControlDown;
        if (alt) flags |= CefEventFlags.AltDown;
        if (shift) flags |= CefEventFlags.ShiftDown;
        return flags;
    }

    private static void Focus(ChromiumWebBrowser browser)
    {
        // Focusing before the handle exists would force handle creation, so focus is skipped until
        // then.
        if (browser.IsHandleCreated)
        {
            browser.Focus();
        }
    }

    /// <summary>
    /// Prefers CEF's own window over the WinForms control's HWND. The control handle stays as the fallback for
    /// content with no browser yet.
    /// </summary>
    private static IntPtr Handle(ChromiumWebBrowser browser, string name, Action<string, Exception> logError)
    {
        try
        {
            // A throwing lookup is logged and falls through to the control handle, same as a zero
            // result.
            var cef = browser.GetBrowser()?.GetHost()?.GetWindowHandle() ?? IntPtr.Zero;
            if (cef != IntPtr.Zero)
            {
                return cef;
            }
        }
        catch (Exception ex)
        {
            logError($"[{name}] GetWindowHandle threw", ex);
        }

        // Reading Handle before creation would create it, so zero is returned instead.
        return browser.IsHandleCreated ? browser.Handle : IntPtr.Zero;
    }
}
