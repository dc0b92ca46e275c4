using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.CustomControls.DisplayStep;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.CompareTool.ComparisonProgress
{
    /// <summary>
    /// Provides a fluent API for defining sequential or combined asynchronous comparison steps,
    /// with built-in cancellation and automatic step status tracking.
    /// Each step is represented by a DisplayStep object for progress UI.
    /// </summary>
    internal class TaskStepBuilder : IDisposable
    {
        /// <summary>
        /// Identifier for the comparison operation, used to link steps to a comparison instance.
        /// </summary>
        private readonly ComparisonId _comparisonId;

        /// <summary>
        /// CancellationTokenSource shared by all steps added through this builder.
        /// </summary>
        public readonly CancellationTokenSource CancellationTokenSource;

        /// <summary>
        /// Internal list tracking all defined steps in order of execution.
        /// </summary>
        private readonly List<DisplayStep> _steps;

        /// <summary>
        /// Returns the list of all <see cref="DisplayStep"/> objects registered in this builder.
        /// </summary>
        public List<DisplayStep> Steps => _steps;

        /// <summary>
        /// Initializes a new <see cref="TaskStepBuilder"/> with a comparison ID and its own cancellation token source.
        /// </summary>
        /// <param name="comparisonId">The unique comparison identifier for the operation.</param>
        public TaskStepBuilder(ComparisonId comparisonId)
        {
            CancellationTokenSource = new CancellationTokenSource();
            _steps = new List<DisplayStep>();
            _comparisonId = comparisonId;
        }

        /// <summary>
        /// Adds a step to the builder that returns a single task.
        /// The step is marked as Started/Completed/Failed automatically.
        /// </summary>
        /// <typeparam name="T">The result type of the task.</typeparam>
        /// <param name="func">A function that starts the task.</param>
        /// <returns>A new task representing this step, scheduled to run on the thread pool.</returns>
        public Task<T> Add<T>(Func<Task<T>> func)
        {
            // The step is registered before its task starts, so Steps lists it as not yet started
            // until the pool runs it.
            var displayStep = new DisplayStep { Name = "export_step", Comparison = _comparisonId };
            this._steps.Add(displayStep);

            // The token only stops the step if cancelled before the pool picks it up; once
            // running, func is not given the token and runs to the end.
            return Task.Run(async () =>
            {
                displayStep.State = DisplayStepState.Started;

                try
                {
                    var result = await func().ConfigureAwait(false);
                    displayStep.State = DisplayStepState.Completed;
                    return result;
                }
                catch
                {
                    displayStep.State = DisplayStepState.Failed;
                    throw;
                }
            }, CancellationTokenSource.Token);
        }

        /// <summary>
        /// Adds a step that waits for several tasks to complete (using Task.WhenAll)
        /// before executing a new task. Marks step states accordingly and observes all antecedent task exceptions.
        /// </summary>
        /// <typeparam name="S">The type returned by the antecedent tasks.</typeparam>
        /// <typeparam name="T">The type returned by the step's own task.</typeparam>
        /// <param name="tasks">The collection of tasks to await.</param>
        /// <param name="func">A function that runs after all antecedents complete.</param>
        /// <returns>A new task representing this combined step, scheduled to run on the thread pool.</returns>
        public Task<T> WhenAll<S, T>(IEnumerable<Task<S>> tasks, Func<Task<T>> func)
        {
            var displayStep = new DisplayStep { Name = "export_step", Comparison = _comparisonId };
            this._steps.Add(displayStep);

            // WhenAll enumerates tasks once here; an empty sequence yields an already completed
            // task, so func runs straight away.
            var allTasks = Task.WhenAll(tasks);

            allTasks.ContinueWith(antecedent =>
            {
                // Reading the exception marks a faulted antecedent as observed, so it is not
                // reported as unobserved when collected.
                _ = antecedent.Exception;
            }, TaskScheduler.Default);

            // The continuation runs even if an antecedent faulted or was cancelled, so func still
            // runs after a failed input.
            return allTasks.ContinueWith(async antecedent =>
            {
                displayStep.State = DisplayStepState.Started;

                try
                {
                    var result = await func().ConfigureAwait(false);
                    displayStep.State = DisplayStepState.Completed;
                    return result;
                }
                catch
                {
                    displayStep.State = DisplayStepState.Failed;
                    throw;
                }
            }, CancellationTokenSource.Token, TaskContinuationOptions.None, TaskScheduler.Default).Unwrap();
        }

        /// <summary>
        /// Releases resources used by the <see cref="CancellationTokenSource"/>.
        /// </summary>
        public void Dispose()
        {
            // Cancel before disposing if steps may still be pending; the source must not be used
            // after this.
            this.CancellationTokenSource.Dispose();
        }
    }
}
