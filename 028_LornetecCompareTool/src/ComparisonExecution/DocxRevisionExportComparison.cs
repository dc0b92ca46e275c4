/*
 * Runs a track-changes DOCX comparison as two tasks in sequence. A revision task produces a
 * response holding a revision DOCX path, a metadata task is then run against that path, and the
 * response is wrapped in the result. Both tasks are built once in the constructor from injected
 * factories that share the context and cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareRunner.Messages;
using log4net;

namespace Lornetec.CompareTool.ComparisonExecution
{
	public class DocxRevisionExportComparison : ComparisonBase<DocxRevisionComparisonResult>
	{
		public delegate DocxRevisionExportComparison Factory(
			PreprocessedComparisonContext context, CancellationToken cancellationToken);
		
		static readonly ILog Log = LogManager.GetLogger(typeof(DocxRevisionExportComparison));
		
		/// <summary>
		/// Read from the context settings at construction. Here it only switches on extra log
		/// lines; the task sequence is the same either way.
		/// </summary>
		readonly bool _isBackgroundComparison;
		
		private readonly DocxRevisionTask _docxRevisionTask;
		private readonly AnnotateMetadataTask _annotateMetadataTask;

		public DocxRevisionExportComparison(
			PreprocessedComparisonContext context,
			CancellationToken cancellationToken,
			DocxRevisionTask.Factory compareTaskFactory,
			AnnotateMetadataTask.Factory annotationTaskFactory)
			: base(context)
		{
			_isBackgroundComparison = context.Settings.IsBackgroundJob;

			_docxRevisionTask = compareTaskFactory(context, cancellationToken);
			_annotateMetadataTask = annotationTaskFactory(context, cancellationToken);
		}

		protected override async Task<DocxRevisionComparisonResult> PerformCompare()
		{
			if (_isBackgroundComparison)
			{
				Log.Info($"Running track changes comparison in background mode for job {Context.Id}");
			}

			// Start DOCX revision task
			NotifyStart(_docxRevisionTask);
			// This must finish before annotation, which needs the file path it returns. If it
			// throws, annotation is skipped and no result is created.
			DocxCompareResponse response = await _docxRevisionTask.Run()
				.ConfigureAwait(false);

			// Inject metadata into the revision DOCX
			await _annotateMetadataTask.Run(response.RevisionDocxFilePath)
				.ConfigureAwait(false);

			if (_isBackgroundComparison)
			{
				Log.Info($"Track changes background comparison completed for job {Context.Id} - Word document ready to open directly");
			}

			// Create result with DOCX response and comparison data
			return new DocxRevisionComparisonResult(Context, response);
		}
	}
}
