/*
 * Averages the progress of several step groups, driven by a 50 ms timer. BeginGradualProgression
 * starts the ticks, and each tick passes one shared rate factor to every group. It then raises
 * change notifications for the groups that advanced and sets the service's own progress to the
 * floored mean. Disposing the returned object stops the timer and runs one final tick.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Timer = System.Timers.Timer;
using Lornetec.CompareTool.CustomControls.DisplayStep;

namespace Lornetec.CompareTool.ComparisonProgress;

public class TaskProgressService : TaskProgressSource {
    private readonly List<TaskProgressGroup> _stepsGroups;

    public TaskProgressGroup AddStepsGroup(IEnumerable<DisplayStep> steps) {
        var group = new TaskProgressGroup(steps);
        _stepsGroups.Add(group);
        return group;
    }

    public IDisposable? BeginGradualProgression() {
        // With no groups there is nothing to track, so progress jumps straight to 100 and no timer
        // starts.
        if (_stepsGroups.Count < 1) {
            SetProgressAndNotify(100);
            return null;
        }

        var timer = new Timer {
            Interval = 50,
        };

        timer.Elapsed += GradualProgress;

        timer.Start();

        return new TimerDisposable(timer, GradualProgress);
    }

    private void GradualProgress() {
        var rateScaleFactor = GetRateScaleFactor();
        var progress = 0;

        var updatedGroups = new List<TaskProgressSource>();

        foreach (var taskProgressGroup in _stepsGroups) {
            var updated = taskProgressGroup.UpdateProgress(rateScaleFactor);
            if (updated) {
                updatedGroups.Add(taskProgressGroup);
            }
            progress += taskProgressGroup.Progress;
        }

        // The mean is floored, so group values of 100 and 51 give 75.
        var newProgress = (int)Math.Floor((double)progress / _stepsGroups.Count);

        NotifyProgressChanges(updatedGroups);
        SetProgressAndNotify(newProgress);
    }

    private double GetRateScaleFactor() {
        // Example with 8 processors: 7 / (1.75 + 0.75) = 2.8, so with two groups the factor is
        // 1.4.
        if (_stepsGroups.Count < 2) { return 1; }

        // Arbitrary heuristic to account for having parallel tasks:
        // Assumes the threads get used fully after 75% of the work is done:
        //   maxParallel / (0.25 * maxParallel + 0.75)
        var maxParallelIfEverythingWasUsed = Environment.ProcessorCount - 1;
        var baseScale = maxParallelIfEverythingWasUsed / (0.25 * maxParallelIfEverythingWasUsed + 0.75);

        // Having more workers means that the tasks progress in parallel
        // dividing the available bandwidth among them.
        var bandwidthDivider = _stepsGroups.Count;

        return baseScale / bandwidthDivider;
    }

    public TaskProgressService() {
        _stepsGroups = [];
    }

    private void GradualProgress(object? o, ElapsedEventArgs elapsedEventArgs) {
        GradualProgress();
    }

    /// <summary>
    /// Interlocked.Exchange lets only the first Dispose call stop the timer and run the final tick.
    /// </summary>
    private sealed class TimerDisposable(Timer timer, Action dispose) : IDisposable {
        private readonly Timer _timer = timer;
        private readonly Action _dispose = dispose;
        private int _disposed;

        public void Dispose() {
            if (System.Threading.Interlocked.Exchange(ref _disposed, 1) == 1) {
                return;
            }

            _timer.Dispose();
            _dispose();
        }
    }
}
