/*
 * Produces a side-by-side PDF export for a comparison result. Generate builds a temp files set and
 * a ComparisonWindowContext, starts a child IoC scope holding a ComparisonWindowModule over them,
 * resolves ExportsViewModel from that scope and asks it to export. The scope is disposed when
 * Generate returns, on success or failure.
 */
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Ioc;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Ioc;

namespace Lornetec.CompareTool.ComparisonProgress
{
    public class SbsArtifactGenerator : ISbsArtifactGenerator
    {
        private readonly IocContainer container;
        private readonly CompareWindowTempFilesSetBuilder compareWindowTempFilesSetBuilder;

        public SbsArtifactGenerator(IocContainer container, CompareWindowTempFilesSetBuilder compareWindowTempFilesSetBuilder)
        {
            this.container = container;
            this.compareWindowTempFilesSetBuilder = compareWindowTempFilesSetBuilder;
        }

        /// <summary>
        /// Returns the exported file path paired with the resolved output file name, or null when
        /// ExportSideBySide reports failure.
        /// </summary>
        public (FilePath, FileName)? Generate(SideBySidePdfComparisonResult comparisonResult)
        {
            using (var scope = StartComparisonScope(comparisonResult))
            {
                var outputFileName = ExportFileNameExtensions.ResolveSbsOutputFileName(comparisonResult.Ctx, null, false);
                var (success, exportedPath) = scope.Resolve<ExportsViewModel>().ExportSideBySide();
                if (!success)
                {
                    return null;
                }

                return ((FilePath)exportedPath, outputFileName);
            }
        }

        private IocContainer StartComparisonScope(SideBySidePdfComparisonResult comparisonResult)
        {
            // Each call builds a new temp files set from the result's context and response.
            var tempFilesSet = compareWindowTempFilesSetBuilder.Build(comparisonResult.Ctx, comparisonResult.Response);
            var windowContext = new ComparisonWindowContext(comparisonResult.Ctx, tempFilesSet, null, (IComparisonResult)comparisonResult);
            return container.StartChildScope(new BaseIocModule[] { new ComparisonWindowModule(windowContext, (IComparisonResult)comparisonResult) });
        }
    }
}
