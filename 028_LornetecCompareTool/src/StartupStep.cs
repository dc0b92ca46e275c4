using System;
using System.Diagnostics;
using log4net;

namespace Lornetec.CompareTool;

/// <summary>
/// Result of one startup step.
/// </summary>
internal sealed class StartupStepResult
{
    public string Name { get; init; } = "";
    public double DurationMs { get; init; }
    public bool Success { get; init; }
    public string? ErrorType { get; init; }
}

/// <summary>
/// Wraps per-step timing and error logging around startup steps.
/// </summary>
internal static class StartupStep
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(StartupStep));

    /// Runs an action and records its duration. If the action throws and
    /// fatal is true, the exception is rethrown.
    public static void Run(string name, Action action, bool fatal = true)
    {
        // Also counts time that a failing action spends before it throws, so failures report their
        // real duration.
        Stopwatch sw = Stopwatch.StartNew();

        try
        {
            // Holds the BEGIN entry inside the try, so an exception there is recorded as a failure
            // of this step.
            Log.Debug($"[Startup] BEGIN {name}");
            action();
            sw.Stop();
            double ms = sw.Elapsed.TotalMilliseconds;

            Log.Info($"[Startup] OK {name} in {ms:F0} ms");
            StartupTelemetry.Add(name, ms, success: true);
        }
        catch (Exception ex)
        {
            sw.Stop();
            double ms = sw.Elapsed.TotalMilliseconds;
            string msg = $"[Startup] {(fatal ? "FATAL" : "NON-FATAL")} error in {name} after {ms:F0} ms";

            // Records telemetry before the rethrow, so fatal failures are counted too.
            StartupTelemetry.Add(name, ms, success: false, ex);
            if (fatal)
            {
                Log.Fatal(msg, ex);

                // Rethrows only fatal failures; non-fatal ones are logged as errors and startup
                // carries on.
                throw;
            }

            Log.Error(msg, ex);
        }
    }
}
