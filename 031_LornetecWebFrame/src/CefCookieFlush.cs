using System;
using System.Reflection;
using CefSharp;
using log4net;

namespace Lornetec.WebFrame;

/// <summary>
/// Writes the CEF cookie store to disk before the application exits, so that cookies
/// set during the session survive the exit.
///
/// Waits at most the given timeout for CEF to confirm the flush and only logs a warning
/// when the flush is not confirmed or fails.
/// </summary>
public static class CefCookieFlush
{
    static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public static void BeforeExit(TimeSpan timeout)
    {
        try
        {
            // Nothing initialized → nothing to flush (e.g. an exit before any Cef use).
            if (Cef.IsInitialized != true)
            {
                return;
            }

            // Any exception here or during the wait is logged rather than thrown, so exit always
            // continues.
            var cm = Cef.GetGlobalCookieManager(null);
            var flushed = cm?.FlushStoreAsync();

            // Wait blocks the exiting thread for at most the timeout. Result is read only after
            // Wait returns true, so it cannot block further.
            if (flushed is null || !flushed.Wait(timeout) || !flushed.Result)
            {
                Log.Warn($"CEF did not confirm saving the sign-ins (cookies) within {timeout.TotalSeconds:0.#} s; a sign-in made just before this exit may be lost.");
            }
        }
        catch (Exception e)
        {
            Log.Warn("Saving the sign-ins (CEF cookies) on exit failed", e);
        }
    }
}
