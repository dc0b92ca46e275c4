/*
 * Helpers for DisplayStep sequences: filtering out skipped steps, and copying an awaited task's
 * outcome onto a step's State.
 */
using System.Threading.Tasks;

namespace Lornetec.CompareTool.CustomControls.DisplayStep
{
    public static class DisplayStepExtensions
    {
        public static IEnumerable<DisplayStep> ExcludeSkipped(this IEnumerable<DisplayStep> steps)
        {
            return steps.Where(step => step.State != DisplayStepState.Skipped);
        }

        /// <summary>
        /// Moves a Queued step to Started; a faulted or cancelled task sets Failed and rethrows. In
        /// finally, a step that still reports IsInProgress is set to Completed. Because of
        /// ConfigureAwait(false), State may be set off the calling thread.
        /// </summary>
        public static async Task SynchroniseStateWith<T>(this DisplayStep step, Task<T> task)
        {
            if (step.State == DisplayStepState.Queued)
            {
                step.State = DisplayStepState.Started;
            }

            try
            {
                await task.ConfigureAwait(false);
            }
            catch
            {
                step.State = DisplayStepState.Failed;
                throw;
            }
            finally
            {
                if (step.IsInProgress)
                {
                    step.State = DisplayStepState.Completed;
                }
            }
        }
    }
}
