/*
 * Pairs the temp files a comparison viewer window needs with the configuration that the viewer
 * opens with.
 */
using Lornetec.CompareTool.CompareSelector;
using ElraVan.WebHost.ComparisonViewer;

namespace Lornetec.CompareTool.ComparisonPostProcessors.InteractivePostProcessors;

public record ViewerPostProcessorResult(
    CompareWindowTempFilesSetBase ComparisonTempFilesSet,
    ComparisonViewerConfig Config
) : IPostProcessorResult;
