/*
 * Declares an asynchronous step that turns a comparison result and the requested file types into a
 * read-only list of export targets.
 */
using Lornetec.CompareTool.SettingsUi;
using Lornetec.Dms;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress
{
    public interface IComparisonExportPreparer
    {
        /// <summary>
        /// The cancellation token defaults to none, so callers may leave it out.
        /// </summary>
        Task<IReadOnlyList<ExportTarget>> PrepareAsync(
            IComparisonResult comparisonResult,
            IReadOnlyList<QuickCompareSettings.CompareFileType> exportTypes,
            CancellationToken ct = default);
    }
}
