using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using log4net;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>Tracks the time from the user's file-add gesture through the named
/// steps that follow, logging each step and a final summary. Logging-only.</summary>
internal sealed class FileAddTiming
{
    /// <summary>
    /// Per thread, so a timing set on the UI thread is invisible to drops handled on other threads.
    /// </summary>
    [ThreadStatic] private static FileAddTiming? current;

    private readonly ILog log;
    private readonly string gesture;
    private readonly Stopwatch stopwatch;
    private readonly List<string> marks = new();

    private FileAddTiming(ILog log, string gesture)
    {
        this.log = log;
        this.gesture = gesture;
        stopwatch = Stopwatch.StartNew();
    }

    public static FileAddTiming? Current => current;

    public static FileAddTiming Start(ILog log, string gesture)
    {
        log.Info($"FileAdd timing: {gesture} started");
        return new FileAddTiming(log, gesture);
    }

    /// <summary>Adopt the in-flight timing when there is one, otherwise the drop is the start.</summary>
    public static FileAddTiming ForDrop(ILog log, string gesture)
    {
        // A drop inside WhileCurrent on the same thread joins the gesture's timing instead of
        // restarting the clock.
        var inFlight = Current;
        if (inFlight is not null)
        {
            inFlight.Mark($"{gesture} received");
            return inFlight;
        }

        return Start(log, gesture);
    }

    public void Mark(string step)
    {
        // Elapsed time is read before taking the lock so waiting for it does not inflate the mark.
        var elapsed = stopwatch.ElapsedMilliseconds;
        // Marks may come from several threads, e.g. the dispatcher callback of MarkWhenRendered.
        lock (marks)
        {
            marks.Add($"{step}={elapsed}");
        }

        log.Info($"FileAdd timing: {step} after {elapsed} ms since {gesture}");
    }

    public void Finish(string step)
    {
        Mark(step);
        string summary;
        lock (marks)
        {
            summary = string.Join(", ", marks);
        }

        log.Info($"FileAdd timing summary: {gesture} total {stopwatch.ElapsedMilliseconds} ms; {summary}");
    }

    /// <summary>Finishes the timing once the current thread's dispatcher has worked
    /// through what was already posted. Without a dispatcher nothing is logged.</summary>
    public void MarkWhenRendered(string step = "slot rendered")
    {
        // ContextIdle runs after normal and render work already queued, so the mark follows layout
        // and rendering.
        Dispatcher.FromThread(Thread.CurrentThread)?.BeginInvoke(
            DispatcherPriority.ContextIdle,
            new Action(() => Finish(step)));
    }

    /// <summary>Run a synchronous call with this timing as ambient context so
    /// nested calls reuse the same start.</summary>
    public T WhileCurrent<T>(Func<T> call)
    {
        // Restoring the previous value lets WhileCurrent nest without losing the outer timing.
        var previous = current;
        current = this;
        try
        {
            return call();
        }
        finally
        {
            current = previous;
        }
    }

    public void WhileCurrent(Action call)
    {
        WhileCurrent(() =>
        {
            call();
            // Dummy result so the Action overload can reuse the generic one.
            return 0;
        });
    }
}
