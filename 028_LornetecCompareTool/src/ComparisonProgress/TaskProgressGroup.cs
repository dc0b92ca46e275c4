/*
 * Turns a set of display steps into a progress value that only rises. When a step is seen
 * starting, it takes a share of the group's weight proportional to its time estimate. Finished
 * steps count in full, while running steps approach their share along an exponential curve of
 * elapsed time over estimated time. UpdateProgress is meant to be called repeatedly, and the step
 * lists and weight carry over between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareTool.CustomControls.DisplayStep;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.ComparisonProgress;

public class TaskProgressGroup : TaskProgressSource {
    private record InProgressStep(DisplayStep Step, double Weight, DateTime Start);

    /// <summary>
    /// Steps not yet seen running; steps already finished at construction are left out.
    /// </summary>
    private readonly LinkedList<DisplayStep> _nonStartedSteps;

    private readonly List<InProgressStep> _inProgressSteps;

    /// <summary>
    /// Share of the group's total weight still held by unstarted steps; starts at 1.
    /// </summary>
    private double _weight;

    private readonly object _lockUpdateProgress;

    public TaskProgressGroup(IEnumerable<DisplayStep> steps) {
        _lockUpdateProgress = new object();
        _nonStartedSteps = new LinkedList<DisplayStep>(steps.Where(s => !s.IsFinished));
        _inProgressSteps = new List<InProgressStep>();

        _weight = 1.0;
    }

    public bool UpdateProgress(double rateScaleFactor) {
        // The lock stops overlapping timer callbacks from changing the step lists at the same
        // time.
        lock (_lockUpdateProgress) {
            return UpdateProgressInternal(rateScaleFactor);
        }
    }

    private bool UpdateProgressInternal(double rateScaleFactor) {
        var now = DateTime.Now;

        var (started, startedWeight) = GatherStartedSteps(_nonStartedSteps, now, _weight);
        _inProgressSteps.AddRange(started);
        _inProgressSteps.RemoveAll(s => s.Step.IsFinished);

        _weight = startedWeight;

        if (_nonStartedSteps.Count == 0 && _inProgressSteps.Count == 0) {
            return SetProgress(100);
        }

        var weightSumInProgress = _inProgressSteps.Sum(s => s.Weight);
        // Weight held by neither unstarted nor running steps, which is the weight of the steps
        // that have finished.
        var remainingWeight = 1.0 - _weight - weightSumInProgress;
        // Each running step adds weight × (1 − e^(−rate × elapsed / estimate)), with the estimate
        // floored at 25 ms. When elapsed equals the estimate and the rate is 1, that gives about
        // 63% of the step's weight.
        var expWeightSum = _inProgressSteps.Sum(s => s.Weight * (1 - Math.Exp(-1 * rateScaleFactor * (now - s.Start).TotalMilliseconds / Math.Max(25, s.Step.TimeEstimate.TotalMilliseconds))));

        // Math.Max stops the value from dropping when newly started steps redistribute weight.
        return SetProgress(
            Math.Max(
                Progress,
                (int)Math.Ceiling((remainingWeight + expWeightSum) * 100)
            )
        );
    }

    private static (List<InProgressStep> StartedSteps, double CurrentWeight) GatherStartedSteps(
        LinkedList<DisplayStep> nonStartedSteps,
        DateTime now,
        double weight
    ) {
        // With nothing left unstarted, the remaining weight becomes 0.
        if (nonStartedSteps.Count == 0) { return ([], 0.0); }

        var nonStartedTime = TimeSpan.Zero;

        foreach (var node in nonStartedSteps.EnumerateNodes()) {
            if (node.Value.IsFinished) {
                nonStartedSteps.Remove(node);
            } else {
                nonStartedTime += node.Value.TimeEstimate;
            }
        }

        var nonStartedTimeMs = Math.Max(nonStartedTime.TotalMilliseconds, 1);
        // Floored at 0.01 so that steps starting late still get a non-zero weight.
        var currentWeight = Math.Max(weight, 0.01);

        var startedSteps = new List<InProgressStep>();

        var startedTime = TimeSpan.Zero;

        foreach (var node in nonStartedSteps.EnumerateNodes()) {
            if (!node.Value.IsInProgress) { continue; }

            nonStartedSteps.Remove(node);
            startedTime += node.Value.TimeEstimate;

            // Example: with weight 1 and pending estimates of 300 and 700 ms, the 300 ms step gets
            // 0.3 when it starts and 0.7 remains.
            startedSteps.Add(new InProgressStep(node.Value, node.Value.TimeEstimate.TotalMilliseconds / nonStartedTimeMs * currentWeight, now));
        }

        var newWeight = currentWeight * (1 - startedTime.TotalMilliseconds / nonStartedTimeMs);

        return (startedSteps, newWeight);
    }
}
