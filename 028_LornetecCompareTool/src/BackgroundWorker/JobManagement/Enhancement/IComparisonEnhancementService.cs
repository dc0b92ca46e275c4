using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Core;

namespace Lornetec.CompareTool.BackgroundWorker.JobManagement.Enhancement;

/// <summary>
/// Produces the artifacts a finished comparison did not make up front, when an export or the viewer
/// asks for them. Callers check <see cref="CanEnhance"/> before the Enhance methods.
/// </summary>
public interface IComparisonEnhancementService
{
    bool CanEnhance(IComparisonResult comparisonResult);

    Task EnhanceForExport(
        IComparisonResult comparisonResult,
        ArtifactIdentifiers artifactId,
        BackgroundComparisonJob job,
        CancellationToken cancellationToken = default);

    Task EnhanceForViewer(
        IComparisonResult comparisonResult,
        BackgroundComparisonJob job,
        CancellationToken cancellationToken = default);
}
