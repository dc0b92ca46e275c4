/*
 * Runs a shared list of cleanup steps, currently a Chromium cookie flush limited to two seconds,
 * once until the flag is reset. RunThenExit runs them before a caller-supplied exit action and
 * clears the flag if that action throws, so a later attempt repeats the cleanup.
 */
using System.Reflection;
using Lornetec.WebFrame;
using log4net;

namespace Lornetec.CompareTool;

/// <summary>
///     Runs cleanup steps once before the process exits.
/// </summary>
public static class BeforeProcessExit
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    private static int _hasRun;

    internal static Action[] Steps =
    [
        // Flush Chromium's cookie store before the browser process goes away.
        () => CefCookieFlush.BeforeExit(TimeSpan.FromSeconds(2)),
    ];

    public static void Run()
    {
        // Exchange returns the previous value, so only a caller that sees 0 proceeds; later or
        // concurrent callers return at once.
        if (Interlocked.Exchange(ref _hasRun, 1) == 1)
        {
            return;
        }

        foreach (Action step in Steps)
        {
            try
            {
                step();
            }
            catch (Exception ex)
            {
                // A failing step is logged and skipped so the remaining steps still run.
                Log.Warn("A step before the process exits failed", ex);
            }
        }
    }

    public static void RunThenExit(Action exit)
    {
        Run();

        try
        {
            exit();
        }
        catch
        {
            Interlocked.Exchange(ref _hasRun, 0);

            throw;
        }
    }

    internal static void ResetForTests()
    {
        Interlocked.Exchange(ref _hasRun, 0);
    }
}
