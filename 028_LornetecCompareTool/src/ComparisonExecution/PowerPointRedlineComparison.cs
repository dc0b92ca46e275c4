/*
 * Runs a PowerPoint redline comparison in two steps: the redline task produces a redline file,
 * then the metadata annotation task runs on that file's path. Both tasks are created in the
 * constructor from factories and share the launch context and cancellation token. The Factory
 * delegate lets a caller supply only the context and token. The result pairs the launch context
 * with the redline response.
 */
using System.Threading;
using System.Threading.Tasks;

using Autofac;

using Lornetec.CompareRunner;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;


namespace Lornetec.CompareTool.ComparisonExecution
{
    public class PowerPointRedlineComparison : ComparisonBase<PowerPointRedlineComparisonResult>
    {
        public delegate PowerPointRedlineComparison Factory(ComparisonLaunchContext launchContext, CancellationToken cancellationToken);

        private readonly PowerPointRedlineTask _redlineTask;
        private readonly AnnotateMetadataTask _annotationTask;

        public PowerPointRedlineComparison(ComparisonLaunchContext launchContext, CancellationToken cancellationToken, PowerPointRedlineTask.Factory redlineTaskFactory, AnnotateMetadataTask.Factory annotateTaskFactory) : base(launchContext)
        {
            _redlineTask = redlineTaskFactory(launchContext, cancellationToken);
            _annotationTask = annotateTaskFactory(LaunchContext, cancellationToken);
        }

        protected override async Task<PowerPointRedlineComparisonResult> PerformCompare()
        {
            NotifyStart(_redlineTask);
            var powerPointRedlineResponse = await _redlineTask.Run().ConfigureAwait(false);
            // Annotation needs the redline file path, so it starts only after the redline task
            // completes.
            await _annotationTask.Run(powerPointRedlineResponse.PowerPointRedlineFilePath).ConfigureAwait(false);

            return new PowerPointRedlineComparisonResult(LaunchContext, powerPointRedlineResponse);
        }
    }
}
