/*
 * Produces a PowerPoint redline and, outside background jobs, a preview PDF made from it for the
 * viewer. Both tasks are built in the constructor from injected factories that share the context
 * and cancellation token, and the background flag from the settings picks one of two paths. Each
 * path reports a task as started before running it. The interactive path feeds the redline's
 * output file into the PDF task, while the background path returns a result whose viewer response
 * is null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.CompareTool.ComparisonExecution
{
	public sealed class PptxRedlineComparison : ComparisonBase<PptxRedlineComparisonResult>
	{
		public delegate PptxRedlineComparison Factory(
			PreprocessedComparisonContext context,
			CancellationToken cancellationToken);

		static readonly ILog Log = LogManager.GetLogger(typeof(PptxRedlineComparison));

		private readonly bool _isBackgroundComparison;
		/// <summary>
		/// Kept so the interactive path can check for cancellation itself, between the two tasks.
		/// </summary>
		private readonly CancellationToken _cancellationToken;
		private readonly PowerPointRedlineTask _powerPointRedlineTask;
		private readonly PptxViewerPdfTask _viewerPdfTask;

		public PptxRedlineComparison(
			PreprocessedComparisonContext context,
			CancellationToken cancellationToken,
			PowerPointRedlineTask.Factory redlineTaskFactory,
			PptxViewerPdfTask.Factory viewerPdfTaskFactory)
			: base(context)
		{
			_isBackgroundComparison = context.Settings.IsBackgroundJob;
			_cancellationToken = cancellationToken;

			_powerPointRedlineTask = redlineTaskFactory(context, cancellationToken);
			_viewerPdfTask = viewerPdfTaskFactory(context, cancellationToken);
		}

		/// <summary>
		/// The path is chosen once per job from the flag captured at construction.
		/// </summary>
		protected override async Task<PptxRedlineComparisonResult> PerformCompare()
		{
			if (_isBackgroundComparison)
			{
				return await PerformBackgroundMode().ConfigureAwait(false);
			}
			else
			{
				return await PerformInteractiveMode().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Background mode: PowerPoint redline only.
		/// Viewer PDF generation is deferred.
		/// </summary>
		private async Task<PptxRedlineComparisonResult> PerformBackgroundMode()
		{
			Log.Info($"Running PowerPoint redline comparison in minimal background mode for job {Context.Id}");

			NotifyStart(_powerPointRedlineTask);
			var response = await _powerPointRedlineTask.Run().ConfigureAwait(false);

			Log.Info($"Minimal PPTX background comparison completed for job {Context.Id} - deferring viewer PDF");

			// Return result without viewer preview
			return new PptxRedlineComparisonResult(Context, response, viewerResponse: null);
		}

		/// <summary>
		/// Interactive mode: Full PowerPoint redline with viewer PDF generation.
		/// </summary>
		private async Task<PptxRedlineComparisonResult> PerformInteractiveMode()
		{
			Log.Info($"Running PowerPoint redline comparison in interactive mode for job {Context.Id}");

			// 1. Create PowerPoint redline
			NotifyStart(_powerPointRedlineTask);
			var powerPointResponse = await _powerPointRedlineTask.Run().ConfigureAwait(false);

			// 2. Convert PowerPoint redline to PDF for preview
			var powerPointRedlineFilePath = powerPointResponse.PowerPointRedlineFilePath.AssertNotNull();
			// If cancellation arrived while the redline ran, this throws
			// OperationCanceledException and the PDF conversion never begins.
			_cancellationToken.ThrowIfCancellationRequested();

			NotifyStart(_viewerPdfTask);
			var viewerResponse = await _viewerPdfTask.Run(powerPointRedlineFilePath, new PptxViewerPdfOptions
			{
				GeneratePreview = true, // Interactive mode needs the preview PDF for viewer
				ShowComments = false // Viewer PDF doesn't need comments
			}).ConfigureAwait(false);

			// 3. Return combined result with both PowerPoint native and viewer PDF
			return new PptxRedlineComparisonResult(Context, powerPointResponse, viewerResponse);
		}
	}
}
