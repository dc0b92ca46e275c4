/*
 * Runs an Excel redline comparison in order: a redline task produces a redline workbook, then a
 * metadata task annotates that workbook by its file path, and the redline result is wrapped with
 * the context as the comparison result. Both tasks are built once in the constructor from the same
 * context and cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using PPRs = Lornetec.CompareTool.PreprocessingInformations.PreprocessingResults.IPreprocessingResult;

namespace Lornetec.CompareTool.ComparisonExecution
{
	public class ExcelRedlineComparison : ComparisonBase<ExcelRedlineComparisonResult>
	{
		public delegate ExcelRedlineComparison Factory(PreprocessedComparisonContext context, CancellationToken cancellationToken);

		private readonly ExcelRedlineTask mExcelRedlineTask;
		private readonly AnnotateMetadataTask mAnnotateMetadataTask;

		public ExcelRedlineComparison(PreprocessedComparisonContext context,
			CancellationToken cancellationToken,
			ExcelRedlineTask.Factory compareTaskFactory,
			AnnotateMetadataTask.Factory annotationTaskFactory) : base(context)
		{
			// Both tasks receive the caller's token, so cancelling it reaches the redline and
			// annotation steps alike.
			mExcelRedlineTask = compareTaskFactory.Invoke(context, cancellationToken);
			mAnnotateMetadataTask = annotationTaskFactory.Invoke(context, cancellationToken);
		}

		protected override async Task<ExcelRedlineComparisonResult> PerformCompare()
		{
			NotifyStart(mExcelRedlineTask);

			var result = await mExcelRedlineTask.Run().ConfigureAwait(false);

			// Annotation has to follow the redline step because it works on the file path that
			// step returns.
			await mAnnotateMetadataTask
			      .Run(result.ExcelRedlineFilePath)
			      .ConfigureAwait(false);

			return new ExcelRedlineComparisonResult(Context, result);
		}
	}
}
