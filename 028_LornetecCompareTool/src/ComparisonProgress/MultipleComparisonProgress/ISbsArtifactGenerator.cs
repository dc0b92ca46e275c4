/*
 * Turns an SbsComparisonResult into a file path and name, or null when none results.
 */
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress
{
    public interface ISbsArtifactGenerator
    {
        (FilePath Path, FileName Name)? Generate(SbsComparisonResult result);
    }
}
