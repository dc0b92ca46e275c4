using System;
using System.Threading;

using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>Derives the coarse generate batch progress from worker task events. Each task's progress is weighted by its page count and credited to its phase. Phases are fixed and ordered: <c>rewrite</c>, <c>verify</c>, <c>assemble</c>. The values are progress fractions only, so they are an estimate that can never cause data loss.</summary>
internal sealed class GenerateProgress
{
    public const string Rewrite = "rewrite", Verify = "verify", Assemble = "assemble", Prepare = "prepare";

    private static readonly string[] Order = [Rewrite, Verify, Assemble];

    private readonly Lock Guard = new();
    private readonly string jobId;
    private readonly Action<JobProgressDto> report;
    private readonly double[] done;
    private readonly int[] total;
    private int current;
    /// <summary>
    /// The last phase and done pair actually reported. It lets identical reports be dropped.
    /// </summary>
    private (int Phase, int Done)? last;

    public GenerateProgress(string jobId, Action<JobProgressDto> report)
    {
        this.jobId = jobId;
        this.report = report;
        done = new double[Order.Length];
        total = new int[Order.Length];
    }

    /// <summary>Sets the phase's true page count before its tasks are dispatched. Otherwise a page could complete while the phase's total was still zero, and a later increase of that total would move the bar backward.</summary>
    public void Expect(string phase, int pages)
    {
        using (Guard.EnterScope()) total[Array.IndexOf(Order, phase)] = pages;
    }

    /// <summary>Returns the per-task progress sink. Each event's fraction of the task's <paramref name="pages"/> is credited to the phase, counting only the growth since the task's previous event.</summary>
    public IProgress<TaskEvent.Progress> Task(string phase, int pages)
    {
        // This is per task and holds the fraction already credited. A repeated event adds nothing.
        double guarded = 0;
        var mine = pages;
        var slot = Array.IndexOf(Order, phase);
        return new InlineProgress<TaskEvent.Progress>(p =>
        {
            // Math.Max keeps a zero Total from dividing by zero. The clamp stops an over-reporting
            // task from crediting more than its own pages.
            var fraction = Math.Clamp((double)p.Done / Math.Max(1, p.Total), 0d, 1d);
            using (Guard.EnterScope())
            {
                // Only the growth is added. With 10 pages, events at 3/10 and then 7/10 credit 3
                // pages and then 4.
                done[slot] += (fraction - guarded) * mine;
                guarded = fraction;
                Emit();
            }
        });
    }

    /// <summary>Accounts for pages of a batch that completed without ever emitting a progress event.</summary>
    public void Done(string phase, int pages)
    {
        using (Guard.EnterScope())
        {
            done[Array.IndexOf(Order, phase)] += pages;
            Emit();
        }
    }

    /// <summary>Jumps a phase to its full page count, for phases whose progress is only knowable as a whole.</summary>
    public void Complete(string phase)
    {
        using (Guard.EnterScope())
        {
            var slot = Array.IndexOf(Order, phase);
            // Max keeps any done value already at or above the total.
            done[slot] = Math.Max(done[slot], total[slot]);
            Emit();
        }
    }

    /// <summary>Reports the current phase's done/total in the fixed order, advancing to the next phase once the current one is full.</summary>
    private void Emit()
    {
        // Phases already passed are reported full before the next begins. current never decreases,
        // so the bar never returns to an earlier phase. A zero-total phase passes at once without
        // being reported.
        while (current < Order.Length - 1 && Floor(current) >= total[current])
        {
            Report(current, total[current]);
            current++;
        }

        Report(current, Floor(current));
    }

    /// <summary>
    /// The epsilon absorbs floating error: credits of 1/3, 1/3 and 1/3 of 3 pages still floor to 3.
    /// The result never exceeds the phase total.
    /// </summary>
    private int Floor(int phase) => Math.Min(total[phase], (int)Math.Floor(done[phase] + 1e-6));

    private void Report(int phase, int done)
    {
        if (total[phase] == 0 || last == (phase, done))
            return;

        last = (phase, done);
        report(new JobProgressDto { JobId = jobId, Phase = Order[phase], Done = done, Total = total[phase] });
    }
}
