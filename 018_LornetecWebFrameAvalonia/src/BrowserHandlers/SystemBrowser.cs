using System;
using System.Diagnostics;

namespace Lornetec.WebFrame.Avalonia.BrowserHandlers;

using log4net;

/// <summary>
/// Hands a link to the operating system's default application for its scheme — a browser for
/// https, a mail client for mailto — from the host's own process, outside the embedded view.
/// </summary>
public static class SystemBrowser
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(SystemBrowser));

    public static void Open(Uri uri)
    {
        try
        {
            // UseShellExecute lets the OS pick the handler for the URI's scheme. The returned
            // Process, which may be null, is disposed at once without waiting for it.
            using var _ = Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception exception)
        {
            // Failures are only logged and never reach the caller. The log names the scheme but
            // not the URL.
            Log.Warn($"Could not open a {uri.Scheme} link in the system browser.", exception);
        }
    }
}
