/*
 * Runs the DOCX redline pipeline steps for a preprocessed comparison context: viewer PDF, change
 * list, redline from base, and redline PDF. Each Execute method creates a fresh task from its
 * injected factory with the context and cancellation token, reports it to the optional start
 * callback, then awaits its Run. The methods are independent, so the caller decides the order and
 * passes in the file paths produced by earlier steps. Awaits use ConfigureAwait(false), so
 * continuations do not return to the caller's synchronization context.
 */
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.ComparisonExecution.TaskOrchestration
{
    public class DocxRedlineTaskOrchestrator : ITaskOrchestrator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DocxRedlineTaskOrchestrator));

        private readonly DocxViewerPdfTask.Factory viewerPdfTaskFactory;
        private readonly DocxRedlineFromBaseTask.Factory redlineFromBaseTaskFactory;
        private readonly DocxRedlinePdfTask.Factory redlinePdfTaskFactory;
        private readonly DocxChangeListTask.Factory changeListTaskFactory;
        /// <summary>
        /// Optional; when null, tasks run without any start notification.
        /// </summary>
        private readonly TaskNotificationCallback notifyStart;

        /// <summary>
        /// Identifies the result type this orchestrator belongs to; CanHandle checks only the
        /// output type, not this property.
        /// </summary>
        public System.Type SupportedComparisonResultType => typeof(DocxRedlineComparisonResult);
        public ComparisonOutput SupportedOutputType => ComparisonOutput.Redline;

        public DocxRedlineTaskOrchestrator(
            DocxViewerPdfTask.Factory viewerPdfTaskFactory,
            DocxRedlineFromBaseTask.Factory redlineFromBaseTaskFactory,
            DocxRedlinePdfTask.Factory redlinePdfTaskFactory,
            DocxChangeListTask.Factory changeListTaskFactory,
            TaskNotificationCallback notifyStart = null)
        {
            this.viewerPdfTaskFactory = viewerPdfTaskFactory;
            this.redlineFromBaseTaskFactory = redlineFromBaseTaskFactory;
            this.redlinePdfTaskFactory = redlinePdfTaskFactory;
            this.changeListTaskFactory = changeListTaskFactory;
            this.notifyStart = notifyStart;
        }

        public bool CanHandle(PreprocessedComparisonContext context)
        {
            // Selects this orchestrator whenever the configured output is Redline, whatever the
            // document type in the context.
            return context.Settings.OutputType == ComparisonOutput.Redline;
        }

        public async Task<DocxViewerPdfResponse> ExecuteViewerPdfTask(
            PreprocessedComparisonContext context,
            string redlineDocumentPath,
            DocxViewerPdfOptions options,
            CancellationToken cancellationToken)
        {
            Log.Debug($"Orchestrating viewer PDF task for context {context.Id}");
            // A new task is built per call, and the factory receives the token, so cancellation is
            // handled inside the task.
            DocxViewerPdfTask task = viewerPdfTaskFactory(context, cancellationToken);
            // The callback fires before Run, so an observer sees the task even when Run later
            // throws or is cancelled.
            notifyStart?.Invoke(task);
            return await task.Run(redlineDocumentPath, options).ConfigureAwait(false);
        }

        public async Task<DocxRedlineChangeListResponse> ExecuteChangeListTask(
            PreprocessedComparisonContext context,
            string redlineBasePath,
            CancellationToken cancellationToken)
        {
            Log.Debug($"Orchestrating change list task for context {context.Id}");
            DocxChangeListTask task = changeListTaskFactory(context, cancellationToken);
            notifyStart?.Invoke(task);
            return await task.Run(redlineBasePath).ConfigureAwait(false);
        }

        public async Task<DocxRedlineResponse> ExecuteRedlineFromBaseTask(
            PreprocessedComparisonContext context,
            string redlineBasePath,
            CancellationToken cancellationToken)
        {
            Log.Debug($"Orchestrating redline from base task for context {context.Id}");
            DocxRedlineFromBaseTask task = redlineFromBaseTaskFactory(context, cancellationToken);
            notifyStart?.Invoke(task);
            return await task.Run(redlineBasePath).ConfigureAwait(false);
        }

        public async Task<DocxRedlinePdfResponse> ExecuteRedlinePdfTask(
            PreprocessedComparisonContext context,
            string redlineBasePath,
            string changeListPath,
            CancellationToken cancellationToken)
        {
            Log.Debug($"Orchestrating redline PDF task for context {context.Id}");
            DocxRedlinePdfTask task = redlinePdfTaskFactory(context, cancellationToken);
            notifyStart?.Invoke(task);

            // A null or empty changeListPath passes null, so an empty string never reaches the
            // task; for "" the call becomes Run(redlineBasePath, null).
            if (!string.IsNullOrEmpty(changeListPath))
            {
                return await task.Run(redlineBasePath, changeListPath).ConfigureAwait(false);
            }
            else
            {
                return await task.Run(redlineBasePath, null).ConfigureAwait(false);
            }
        }
    }
}
