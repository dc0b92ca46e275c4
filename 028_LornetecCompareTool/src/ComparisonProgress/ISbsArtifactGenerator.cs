using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.ComparisonProgress;

/// <summary>
/// Generates a side-by-side artefact from the result of a side-by-side PDF comparison.
/// </summary>
public interface ISbsArtifactGenerator
{
    /// <summary>
    /// Generates the artefact for <paramref name="comparisonResult"/>.
    /// </summary>
    /// <returns>
    /// The folder the artefact was placed in and the artefact's file name, or
    /// <see langword="null"/> when no artefact was generated.
    /// </returns>
    (FilePath folder, FileName name)? Generate(SideBySidePdfComparisonResult comparisonResult);
}
