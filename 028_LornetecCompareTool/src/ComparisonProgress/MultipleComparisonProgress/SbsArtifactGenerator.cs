/*
 * Exports one finished comparison as a side-by-side file. Generate builds the temp file set from
 * the result's context and response, then opens a child IoC scope that holds a window module for
 * them. An ExportsViewModel resolved from that scope runs the export, and a failed export yields
 * null.
 */
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.Ioc;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Ioc;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;

public class SbsArtifactGenerator : ISbsArtifactGenerator
{
    private readonly IocContainer _container;
    private readonly CompareWindowTempFilesSetBuilder _compareWindowTempFilesSetBuilder;

    public SbsArtifactGenerator(IocContainer container, CompareWindowTempFilesSetBuilder compareWindowTempFilesSetBuilder)
    {
        _container = container;
        _compareWindowTempFilesSetBuilder = compareWindowTempFilesSetBuilder;
    }

    public (FilePath, FileName)? Generate(SbsComparisonResult comparisonResult)
    {
        // The child scope is disposed when Generate returns, so it lives only for this one export.
        using var comparisonScoped = CreateScopedChildContainer(comparisonResult);

        var outputFileName = comparisonResult.Ctx.ResolveSbsOutputFileName();
        var (success, tempFilePath) = comparisonScoped
            .Resolve<ExportsViewModel>()
            .ExportSideBySide();
        // On success, pairs the export's temp file path with the output name resolved from the
        // context.
        return !success ? null : ((FilePath, FileName))(tempFilePath, outputFileName);
    }

    private IocContainer CreateScopedChildContainer(SbsComparisonResult comparisonResult)
    {
        var files = _compareWindowTempFilesSetBuilder.Build(comparisonResult.Ctx, comparisonResult.Response);
        var comparisonWindowContext = new ComparisonWindowContext(comparisonResult.Ctx, files);
        return _container.StartChildScope(
            new ComparisonWindowModule(comparisonWindowContext, comparisonResult));
    }
}
