/*
 * Runs a comparison made of a single Office launch task, built in the constructor from an injected
 * factory. The task is reported as started before it runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;

namespace Lornetec.CompareTool.ComparisonExecution
{
	/// <summary>
	/// Comparison for native Office output only, does not require the browser
	/// </summary>
	public class NativeOfficeComparison : ComparisonBase<NativeOfficeComparisonResult>
	{
		public delegate NativeOfficeComparison Factory(
			PreprocessedComparisonContext context, CancellationToken cancellationToken);

		private readonly NativeOfficeLaunchTask _testOfficeLaunch;

		public NativeOfficeComparison(
			PreprocessedComparisonContext context,
			CancellationToken cancellationToken,
			NativeOfficeLaunchTask.Factory compareTaskFactory)
			: base(context)
		{
			_testOfficeLaunch = compareTaskFactory(context, cancellationToken);
		}

		protected override async Task<NativeOfficeComparisonResult> PerformCompare()
		{
			NotifyStart(_testOfficeLaunch);
			// Nothing from this run is kept. An exception propagates to the caller; otherwise an
			// empty result is returned that carries no context or response data.
			await _testOfficeLaunch.Run().ConfigureAwait(false);

			return new NativeOfficeComparisonResult();
		}
	}
}
