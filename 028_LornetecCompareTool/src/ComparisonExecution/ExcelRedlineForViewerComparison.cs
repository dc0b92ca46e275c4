/*
 * Runs the redline task alone and wraps its output with the context in a
 * RedlineWorkbookComparisonResult, with no metadata annotation step afterwards. The task is
 * created once in the constructor, so each instance serves one run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using PPRs = Lornetec.CompareTool.PreprocessingInformations.PreprocessingResults.IPreprocessingResult;

namespace Lornetec.CompareTool.ComparisonExecution
{
	public class ExcelRedlineForViewerComparison : ComparisonBase<RedlineWorkbookComparisonResult>
	{
		public delegate ExcelRedlineForViewerComparison Factory(PreprocessedComparisonContext context, CancellationToken cancellationToken);

		private readonly ExcelRedlineTask mExcelRedlineTask;

		public ExcelRedlineForViewerComparison(PreprocessedComparisonContext context,
			CancellationToken cancellationToken,
			ExcelRedlineTask.Factory compareTaskFactory) : base(context)
		{
			// The token is handed only to the task; this class keeps no copy of it and makes no
			// cancellation check of its own.
			mExcelRedlineTask = compareTaskFactory.Invoke(context, cancellationToken);
		}

		protected override async Task<RedlineWorkbookComparisonResult> PerformCompare()
		{
			NotifyStart(mExcelRedlineTask);

			var result = await mExcelRedlineTask.Run();

			return new RedlineWorkbookComparisonResult(Context, result);
		}
	}
}
