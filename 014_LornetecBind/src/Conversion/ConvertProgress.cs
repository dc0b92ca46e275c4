/// Conversion progress as a value from 0 to Total, reported only when it rises.
namespace Lornetec.Bind.Conversion;

using Lornetec.Bind.Worker.Contracts;

/// <summary>
/// Shared across threads; values only ever rise, and nothing is reported without a reporter.
/// </summary>
public sealed class ConvertProgress
{
    private readonly Action<int, int>? report;
    private int reported;
    public const int Total = 1000;

    public ConvertProgress(Action<int, int>? report)
    {
        this.report = report;
        reported = -1; // so a first report of 0 still lands
    }

    public bool Reports => report is not null;
    public static ConvertProgress None { get; } = new(null);

    public void At(double fraction)
    {
        if (report is null) return;
        // Fractions are clamped to 0–1 and rounded, so 0.3337 becomes 334 of 1000.
        var value = (int)Math.Round(Math.Clamp(fraction, 0, 1) * Total);
        // Only a rise is reported, so the value never moves backwards.
        lock (this)
        {
            if (value <= reported) return;
            reported = value;
        }
        // The reporter runs outside the lock, so a slow reporter doesn't hold up other callers. An
        // OperationCanceledException it throws still ends the conversion.
        try { report(value, Total); }
        catch (Exception error) when (error is not OperationCanceledException)
        {
            // A failing reporter doesn't cost the conversion its result; it's logged and ignored.
            System.Diagnostics.Trace.TraceWarning($"bind: conversion progress reporter threw; ignored\n{FailureCause.Of(error)}");
        }
    }

    /// The fraction of a step that runs `from` to `to` of the whole run.
    public void Within(double from, double to, double fraction) => At(from + (to - from) * Math.Clamp(fraction, 0, 1));
}
